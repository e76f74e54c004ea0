/*
 * Feeds ConverteCancelarNfseRespostaOrig four raw cancellation replies, each with a request that
 * Pedido builds for Cnpj and NFS-e 15, and checks fragments of the XML it returns.
 */
using Xunit;
using static plugin_el_v204.Tests.Hospedeiro;

namespace plugin_el_v204.Tests
{
    // Job 8: ConverteCancelarNfseRespostaOrig normalises a raw cancellation reply.
    public class CancelamentoOrigTests
    {
        private readonly nfsecomum.IPluginSolucao plugin = new plugins.plugin_el_v204();

        /// <summary>
        /// Gives the same instance as its concrete type, through which the tests call
        /// ConverteCancelarNfseRespostaOrig.
        /// </summary>
        private plugins.plugin_el_v204 Plugin => (plugins.plugin_el_v204)plugin;

        [Fact]
        public void ServicoIndisponivel_DaE97()
        {
            // This plain text should come back as error E97, with the text itself as the message.
            string resposta = Plugin.ConverteCancelarNfseRespostaOrig("Serviço indisponível no momento.", Pedido(Cnpj, "15"));
            Assert.Contains("<Codigo>E97</Codigo><Mensagem>Serviço indisponível no momento.</Mensagem>", resposta);
        }

        [Fact]
        public void RespostaComCodigo_DaAPrimeiraMensagem()
        {
            // With two MensagemRetorno in the reply, only the first is kept: the list must close
            // right after E79, and E80 must appear nowhere.
            string resposta = Plugin.ConverteCancelarNfseRespostaOrig("<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>"
                + "<MensagemRetorno><Codigo>E79</Codigo><Mensagem>NFS-e já cancelada.</Mensagem><Correcao>Nada.</Correcao></MensagemRetorno>"
                + "<MensagemRetorno><Codigo>E80</Codigo><Mensagem>Outra.</Mensagem><Correcao>Outra.</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>", Pedido(Cnpj, "15"));
            Assert.Contains("<MensagemRetorno><Codigo>E79</Codigo><Mensagem>NFS-e já cancelada.</Mensagem><Correcao>Nada.</Correcao></MensagemRetorno></ListaMensagemRetorno>", resposta);
            Assert.DoesNotContain("E80", resposta);
        }

        [Fact]
        public void Confirmacao_DaNumeroCnpjEDataHora()
        {
            // The reply names CNPJ 99888777000166 but the assertion expects 11222333000181, so the
            // result's CNPJ is not copied from the reply, while the number, municipal
            // registration, city code and DataHora are.
            string resposta = Plugin.ConverteCancelarNfseRespostaOrig("<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><RetCancelamento><NfseCancelamento><Confirmacao><Pedido><InfPedidoCancelamento>"
                + "<IdentificacaoNfse><Numero>15</Numero><CpfCnpj><Cnpj>99888777000166</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal><CodigoMunicipio>3550308</CodigoMunicipio></IdentificacaoNfse>"
                + "<CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>2026-12-13T10:00:00</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>", Pedido(Cnpj, "15"));
            Assert.Contains("<Numero>15</Numero><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal><CodigoMunicipio>3550308</CodigoMunicipio>", resposta);
            Assert.Contains("<DataHora>2026-12-13T10:00:00</DataHora></Confirmacao>", resposta);
        }

        [Fact]
        public void TextoQueNaoEXml_DaCodigoE()
        {
            // Text that is neither XML nor the unavailable-service message falls back to code E
            // and a fixed message.
            string resposta = Plugin.ConverteCancelarNfseRespostaOrig("Erro 500 no servidor", Pedido(Cnpj, "15"));
            Assert.Contains("<Codigo>E</Codigo><Mensagem>Verficiar Log do integrador para identificar erro</Mensagem>", resposta);
        }
    }
}
