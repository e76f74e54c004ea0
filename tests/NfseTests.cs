/*
 * Issues fresh NFS-e by sending a batch to the main city, then queries them by RPS and by number
 * range and cancels them, checking the raw answer text returned through ref. EmiteLote runs first
 * in each network test, and its records' Numero and CodigoVerificacao build the expected strings.
 * The last test calls the Converte methods directly to check how NFS-e numbers are shortened for
 * each CNPJ setting.
 */
using System;
using System.Linq;
using nfsecomum;
using nfsetipos;
using Xunit;
using static plugin_el_v204.Tests.Hospedeiro;

namespace plugin_el_v204.Tests
{
    // Jobs 5-7 against the city stand-in, on NFS-e that a batch issued first.
    public class NfseTests
    {
        private readonly IPluginSolucao plugin = new plugins.plugin_el_v204();

        private plugins.plugin_el_v204 Plugin => (plugins.plugin_el_v204)plugin;

        /// <summary>
        /// The send's answer is ignored. Single throws unless the city issued exactly one NFS-e for
        /// each number, so a failed send shows up here, and the records come back in the order the
        /// RPS numbers were given.
        /// </summary>
        private prefeitura.Nfse[] EmiteLote(params string[] rps)
        {
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(Lote(Cnpj, rps), Url, null, ref resposta);
            return rps.Select(numero => Cidade.Emitidas.Single(n => n.Rps == numero)).ToArray();
        }

        private string ConsultaRps(string rps)
        {
            string resposta = "";
            plugin.BeltaroConsultarNfseRps(new BeltaroConsultarNfseRpsEnvio
            {
                ConsultarNfseRpsEnvio = new ConsultarNfseRpsEnvio { IdentificacaoRps = new tcIdentificacaoRps { Numero = rps, Serie = "A", Tipo = 1 }, Prestador = Prestador(Cnpj) }
            }, Url, null, ref resposta);
            return resposta;
        }

        /// <summary>
        /// Pagina is fixed at "1", and the range bounds are passed as text.
        /// </summary>
        private static BeltaroConsultarNfseEnvio Faixa(string cnpj, string inicial, string final)
        {
            return new BeltaroConsultarNfseEnvio
            {
                ConsultarNfseFaixaEnvio = new ConsultarNfseFaixaEnvio { Prestador = Prestador(cnpj), Faixa = new ConsultarNfseFaixaEnvioFaixa { NumeroNfseInicial = inicial, NumeroNfseFinal = final }, Pagina = "1" }
            };
        }

        private string ConsultaFaixa(string inicial, string final)
        {
            string resposta = "";
            plugin.BeltaroConsultarNfse(Faixa(Cnpj, inicial, final), Url, null, ref resposta);
            return resposta;
        }

        private string Cancela(string numero)
        {
            string resposta = "";
            plugin.BeltaroCancelarNfse(Pedido(Cnpj, numero), Url, null, ref resposta);
            return resposta;
        }

        [Fact]
        public void ConsultarNfseRps_DaANfseDoSegundoRps()
        {
            string rps = NovoRps();
            // The record at index 1 belongs to rps, the second RPS in the batch.
            var nfse = EmiteLote(NovoRps(), rps)[1];

            Assert.Contains("<CompNfse><Nfse><InfNfse><Numero>" + nfse.Numero + "</Numero><CodigoVerificacao>" + nfse.CodigoVerificacao + "</CodigoVerificacao>", ConsultaRps(rps));
        }

        [Fact]
        public void ConsultarNfse_FaixaDoLoteDaAPrimeiraNfseComSeuRps()
        {
            string rps = NovoRps();
            var notas = EmiteLote(rps, NovoRps());

            // The range covers both NFS-e of the batch, and the answer must contain the first one
            // together with its RPS number.
            string resposta = ConsultaFaixa(notas[0].Numero, notas[1].Numero);
            Assert.Contains("<InfNfse><Numero>" + notas[0].Numero + "</Numero><CodigoVerificacao>" + notas[0].CodigoVerificacao + "</CodigoVerificacao>", resposta);
            Assert.Contains("<IdentificacaoRps><Numero>" + rps + "</Numero>", resposta);
        }

        [Fact]
        public void CancelarNfse_DaConfirmacaoEARpsPassaAStatus2()
        {
            string rps = NovoRps();
            var nfse = EmiteLote(rps)[0];

            // The confirmation repeats the NFS-e number and the CNPJ, and its DataHora has today's
            // date with some time of day.
            string resposta = Cancela(nfse.Numero);
            Assert.Contains("<IdentificacaoNfse><Numero>" + nfse.Numero + "</Numero><CpfCnpj><Cnpj>" + Cnpj + "</Cnpj></CpfCnpj>", resposta);
            Assert.Matches("<DataHora>" + DateTime.Today.ToString("yyyy-MM-dd") + "T[0-9:]{8}</DataHora></Confirmacao>", resposta);
            // After the cancellation, a query by RPS must show the RPS with Status 2.
            Assert.Contains("<Status>2</Status>", ConsultaRps(rps));
        }

        [Fact]
        public void RpsDesconhecido_DaAMensagemDaPrefeitura()
        {
            // An RPS the city never received gives E92 with the city's message word for word.
            Assert.Contains("<Codigo>E92</Codigo><Mensagem>RPS não encontrado na base de dados do município.</Mensagem>", ConsultaRps("999999"));
        }

        [Fact]
        public void FaixaSemNfse_DaAMensagemDaPrefeitura()
        {
            // Numbers 900000 to 900010 are expected to hold no NFS-e, so the answer is message
            // E180.
            Assert.Contains("<ListaMensagemRetorno><MensagemRetorno><Codigo>E180</Codigo>", ConsultaFaixa("900000", "900010"));
        }

        [Fact]
        public void CancelarDuasVezes_DaAMensagemDaPrefeitura()
        {
            var nfse = EmiteLote(NovoRps())[0];
            Cancela(nfse.Numero);

            // Cancelling the same number a second time gives message E79 instead of a
            // confirmation.
            string resposta = Cancela(nfse.Numero);
            Assert.Contains("<ListaMensagemRetorno><MensagemRetorno><Codigo>E79</Codigo>", resposta);
        }

        [Fact]
        public void NumeroComMaisDeNoveCaracteres_PerdeOsQuatroPrimeirosSalvoFormataNumeroNao()
        {
            // A number longer than nine characters loses its first four: "202600000015" has twelve
            // and becomes "00000015", while "15" stays unchanged. Both the range query and the
            // cancel request apply this rule.
            var faixa = Plugin.ConverteConsultarNfseEnvio(Faixa(Cnpj, "202600000015", "15")).Faixa;
            Assert.Equal(new[] { "00000015", "15" }, new[] { faixa.NumeroNfseInicial, faixa.NumeroNfseFinal });
            Assert.Equal("00000015", Plugin.ConverteCancelarNfseEnvio(Pedido(Cnpj, "202600000015")).Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);

            // CnpjAjustes has formataNumero set to nao, so the same twelve-character number passes
            // through unchanged.
            Assert.Equal("202600000015", Plugin.ConverteConsultarNfseEnvio(Faixa(CnpjAjustes, "202600000015", "15")).Faixa.NumeroNfseInicial);
            Assert.Equal("202600000015", Plugin.ConverteCancelarNfseEnvio(Pedido(CnpjAjustes, "202600000015")).Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
        }
    }
}
