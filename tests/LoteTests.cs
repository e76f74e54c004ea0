/*
 * Drives the plugin through the IPluginSolucao methods the host calls, against the city at Url,
 * and checks the answer text the plugin returns through ref. Other tests call
 * ConverteEnviarLoteRpsEnvio directly. They check how ComplementoRps values, the tomador address,
 * ExigibilidadeISS and the CNPJ settings shape the batch. Each test takes fresh RPS numbers from
 * NovoRps and finds what the city issued by those numbers in Cidade.Emitidas, since that list also
 * holds other tests' NFS-e.
 */
using System;
using System.Linq;
using System.Xml.Schema;
using nfsecomum;
using nfsetipos;
using Xunit;
using static plugin_el_v204.Tests.Hospedeiro;

namespace plugin_el_v204.Tests
{
    // Jobs 2-4 against the city stand-in, and the rules of the batch conversion they rest on.
    public class LoteTests
    {
        private readonly IPluginSolucao plugin = new plugins.plugin_el_v204();

        private plugins.plugin_el_v204 Plugin => (plugins.plugin_el_v204)plugin;

        /// <summary>
        /// The answer comes back only through the ref string, which starts empty, and null is
        /// passed as the third argument.
        /// </summary>
        private string Envia(BeltaroEnviarLoteRpsEnvio lote)
        {
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(lote, Url, null, ref resposta);
            return resposta;
        }

        /// <summary>
        /// url defaults to the main city; a test can pass a one-off city from CidadeQueResponde to
        /// control the exact answer.
        /// </summary>
        private string ConsultaLote(string cnpj, string protocolo, string url = null)
        {
            string resposta = "";
            plugin.BeltaroConsultarLoteRps(new BeltaroConsultarLoteRpsEnvio
            {
                ConsultarLoteRpsEnvio = new ConsultarLoteRpsEnvio { Prestador = Prestador(cnpj), Protocolo = protocolo }
            }, url ?? Url, null, ref resposta);
            return resposta;
        }

        [Fact]
        public void EnviarLoteRps_DaProtocolo()
        {
            string rps1 = NovoRps(), rps2 = NovoRps();
            // Protocolo reads the answer as EnviarLoteRpsResposta, so the test fails whether the
            // answer cannot be read or it holds no Protocolo.
            string protocolo = Protocolo(Envia(Lote(Cnpj, rps1, rps2)));

            Assert.False(string.IsNullOrEmpty(protocolo));
            // Counting only the two new RPS numbers keeps the check independent of what other
            // tests issued.
            Assert.Equal(2, Cidade.Emitidas.Count(n => n.Rps == rps1 || n.Rps == rps2));
        }

        [Fact]
        public void EnviarLoteRpsSincrono_DaProtocolo()
        {
            string rps = NovoRps(), resposta = "";
            // Only the protocol and the issue of the first RPS are checked; the values 3 and 1000
            // are passed through as they stand.
            plugin.BeltaroEnviarLoteRpsSincrono(Lote(Cnpj, rps, NovoRps()), Url, null, 3, 1000, ref resposta);

            Assert.False(string.IsNullOrEmpty(Protocolo(resposta)));
            Assert.Contains(Cidade.Emitidas, n => n.Rps == rps);
        }

        [Fact]
        public void ConsultarLoteRps_DaSituacao4ComANfseDoPrimeiroRps()
        {
            string rps1 = NovoRps(), rps2 = NovoRps();
            // The protocol from a fresh send is queried at once. The answer must show Situacao 4
            // and the first RPS's NFS-e with the number and verification code the city recorded.
            string resposta = ConsultaLote(Cnpj, Protocolo(Envia(Lote(Cnpj, rps1, rps2))));

            var nfse = Cidade.Emitidas.Single(n => n.Rps == rps1);
            Assert.Contains("<Situacao>4</Situacao>", resposta);
            Assert.Contains("<InfNfse><Numero>" + nfse.Numero + "</Numero><CodigoVerificacao>" + nfse.CodigoVerificacao + "</CodigoVerificacao>", resposta);
            Assert.Contains("<IdentificacaoRps><Numero>" + rps1 + "</Numero>", resposta);
        }

        [Fact]
        public void ConsultarLoteRps_NumeroDaNfseVaiNormalizado()
        {
            // The one-off city sends CompNfse with the number padded to "000000000000015". The
            // text given back to the host must carry "15", so the plugin drops the leading zeros
            // on the way back. This city ignores the protocol.
            string url = CidadeQueResponde("<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse>"
                + ConversaoTests.CompNfse.Replace("<Numero>15</Numero>", "<Numero>000000000000015</Numero>") + "</ListaNfse></ConsultarLoteRpsResposta>");

            Assert.Contains("<InfNfse><Numero>15</Numero><CodigoVerificacao>AB12CD34</CodigoVerificacao>", ConsultaLote(Cnpj, "00000001", url));
        }

        [Fact]
        public void PrestadorNaoCadastrado_DaAMensagemDaPrefeitura()
        {
            // The full message is expected word for word, including accented characters, so the
            // answer text must keep the city's characters unchanged.
            string resposta = Envia(Lote(CnpjDesconhecido, NovoRps()));

            Assert.Contains("<ListaMensagemRetorno><MensagemRetorno><Codigo>E314</Codigo><Mensagem>CPF/CNPJ do contribuinte inválido.</Mensagem>"
                + "<Correcao>Verifique o Documento enviado pelo Prestador na tag Prestador/CpfCnpj</Correcao></MensagemRetorno></ListaMensagemRetorno>", resposta);
        }

        [Fact]
        public void ProtocoloDesconhecido_DaSituacao3ComAMensagem()
        {
            // A protocol the city did not issue gives Situacao 3 with message E86.
            string resposta = ConsultaLote(Cnpj, "77777777");

            Assert.Contains("<Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E86</Codigo>", resposta);
        }

        [Fact]
        public void RpsSemCampoObrigatorio_ValidaXmlRecusaAntesDeEnviar()
        {
            var lote = Lote(Cnpj, NovoRps());
            // Removing Discriminacao leaves out a field the schema requires.
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Discriminacao = null;
            int emitidas = Cidade.Emitidas.Count;

            // Schema validation throws before any request is made, and the unchanged Emitidas
            // count confirms that nothing reached the city.
            Assert.Throws<XmlSchemaValidationException>(() => Envia(lote));
            Assert.Equal(emitidas, Cidade.Emitidas.Count);
        }

        [Fact]
        public void OutrasDespesasDoComplemento_SomaAoValorServicos()
        {
            string rps = NovoRps();
            var lote = Lote(Cnpj, rps);
            // OutrasDespesas is text and is added to ValorServicos, so 100.00 + 15 gives 115.
            lote.ComplementoRps[0] = new ComplementoRps { Numero = rps, Serie = "A", Tipo = 1, OutrasDespesas = "15" };

            Assert.Equal(115m, Plugin.ConverteEnviarLoteRpsEnvio(lote).LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos);
        }

        [Fact]
        public void InscricaoEstadualTomador_VaiNaDiscriminacao()
        {
            var lote = Lote(Cnpj, NovoRps());
            // The tomador's state registration is appended to Discriminacao after " Inscrição
            // Estadual Tomador: ". When Discriminacao is empty, Observacao takes its place, as the
            // second assertion shows.
            lote.ComplementoRps[0] = new ComplementoRps { InscricaoEstadualTomador = "123456789", Observacao = "Observação" };
            Assert.Equal("Consultoria Inscrição Estadual Tomador: 123456789", Plugin.ConverteEnviarLoteRpsEnvio(lote).LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Discriminacao);

            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Discriminacao = "";
            Assert.Equal("Observação Inscrição Estadual Tomador: 123456789", Plugin.ConverteEnviarLoteRpsEnvio(lote).LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Discriminacao);
        }

        [Fact]
        public void TomadorComUfEX_VaiComoEnderecoExterior()
        {
            var lote = Lote(Cnpj, NovoRps());
            var endereco = lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador.Endereco;
            // Uf "EX" marks a foreign tomador, so TomadorServico.Item must be a tcEnderecoExterior
            // that carries CodigoPais "1600".
            endereco.Uf = "EX";
            endereco.CodigoPais = "1600";

            var enviado = Plugin.ConverteEnviarLoteRpsEnvio(lote).LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.TomadorServico.Item;
            Assert.Equal("1600", Assert.IsType<nfse_el_v204.tcEnderecoExterior>(enviado).CodigoPais);
        }

        [Fact]
        public void MunicipioIncidencia_SoParaExigibilidade1_6e7()
        {
            // For ExigibilidadeISS 1, 6 and 7, MunicipioIncidencia must take the service's
            // CodigoMunicipio 3550308 and be flagged; for 2 it stays 0 and unflagged. Each round
            // builds a fresh batch, so no value carries over.
            foreach (sbyte exigibilidade in new sbyte[] { 1, 2, 6, 7 })
            {
                var lote = Lote(Cnpj, NovoRps());
                lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS = exigibilidade;

                var servico = Plugin.ConverteEnviarLoteRpsEnvio(lote).LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico;
                Assert.Equal(exigibilidade != 2, servico.MunicipioIncidenciaSpecified);
                Assert.Equal(exigibilidade != 2 ? 3550308 : 0, servico.MunicipioIncidencia);
            }
        }

        [Fact]
        public void CompletarIM_CompletaAInscricaoMunicipal()
        {
            // CnpjAjustes has completarIM set to sim, so "12345" is padded with zeros to "0012345"
            // in both the lote's and the RPS's Prestador.
            var envio = Plugin.ConverteEnviarLoteRpsEnvio(Lote(CnpjAjustes, NovoRps()));

            Assert.Equal("0012345", envio.LoteRps.Prestador.InscricaoMunicipal);
            Assert.Equal("0012345", envio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal);
        }

        [Fact]
        public void FormataDataEmissaoReposta_DaDataEmissaoComHora()
        {
            // CnpjDataEmissao has formataDataEmissaoReposta set to sim, so DataEmissao in the
            // query answer gains a midnight time. The date is today's because Lote uses
            // DateTime.Today.
            string resposta = ConsultaLote(CnpjDataEmissao, Protocolo(Envia(Lote(CnpjDataEmissao, NovoRps()))));

            Assert.Contains("<DataEmissao>" + DateTime.Today.ToString("yyyy-MM-dd") + "T00:00:00</DataEmissao>", resposta);
        }
    }
}
