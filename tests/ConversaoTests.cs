/*
 * Checks that the plugin's Converte...Resposta methods carry every value from city answers into
 * nfsetipos host objects. Each answer is deserialized from an XML string through Hospedeiro.Le
 * into nfse_el_v204 types. Each test wraps the shared CompNfse fragment or a message list in a
 * root element that declares Ns, then converts it. It then casts the choice member Item to the
 * host type that answer shape must produce and asserts on its fields. No network is used, and
 * LoteTests reuses CompNfse for a padded-number answer.
 */
using Xunit;
using static plugin_el_v204.Tests.Hospedeiro;

namespace plugin_el_v204.Tests
{
    // Job 9: city answers, read with the plug-in's own nfse_el_v204 types, converted into host objects.
    public class ConversaoTests
    {
        /// <summary>
        /// Ns is placed only on the root tag, and as the XML default namespace it also applies to
        /// every child element, so the fragments built here need no namespace of their own.
        /// </summary>
        private const string Ns = "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";

        /// <summary>
        /// CompNfse has no root namespace and must be embedded inside a root that declares Ns. Each
        /// monetary field in Valores has its own distinct value, so a field copied into the wrong
        /// target fails an assertion. ValorDeducoes is absent from the fragment.
        /// </summary>
        internal const string CompNfse = "<CompNfse><Nfse><InfNfse><Numero>15</Numero><CodigoVerificacao>AB12CD34</CodigoVerificacao><DataEmissao>2026-12-13</DataEmissao>"
            + "<ValoresNfse><BaseCalculo>92.00</BaseCalculo><Aliquota>2</Aliquota><ValorIss>1.84</ValorIss><ValorLiquidoNfse>80.90</ValorLiquidoNfse></ValoresNfse>"
            + "<PrestadorServico><Endereco><Endereco>Rua A</Endereco><Numero>100</Numero><Bairro>Centro</Bairro><CodigoMunicipio>3550308</CodigoMunicipio><Uf>SP</Uf><Cep>01001000</Cep></Endereco></PrestadorServico>"
            + "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>7</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>2026-12-13</DataEmissao><Status>1</Status></Rps>"
            + "<Competencia>2026-12-13</Competencia><Servico><Valores><ValorServicos>100.00</ValorServicos><ValorPis>1.10</ValorPis><ValorCofins>1.20</ValorCofins><ValorInss>1.30</ValorInss>"
            + "<ValorIr>1.40</ValorIr><ValorCsll>1.50</ValorCsll><OutrasRetencoes>1.60</OutrasRetencoes><ValorIss>1.84</ValorIss><Aliquota>2</Aliquota>"
            + "<DescontoIncondicionado>8.00</DescontoIncondicionado><DescontoCondicionado>3.00</DescontoCondicionado></Valores><IssRetido>2</IssRetido><ResponsavelRetencao>1</ResponsavelRetencao>"
            + "<ItemListaServico>01.01</ItemListaServico><Discriminacao>Consultoria</Discriminacao><CodigoMunicipio>3550308</CodigoMunicipio><ExigibilidadeISS>1</ExigibilidadeISS></Servico>"
            + "<Prestador><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal></Prestador>"
            + "<TomadorServico><IdentificacaoTomador><CpfCnpj><Cpf>12345678909</Cpf></CpfCnpj></IdentificacaoTomador><RazaoSocial>Fulano de Tal</RazaoSocial></TomadorServico>"
            + "<OptanteSimplesNacional>2</OptanteSimplesNacional><IncentivoFiscal>2</IncentivoFiscal></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";

        /// <summary>
        /// The plugin is held through IPluginSolucao, as the host holds it; Plugin casts it back to
        /// the concrete class so the tests can call the Converte methods directly.
        /// </summary>
        private readonly nfsecomum.IPluginSolucao plugin = new plugins.plugin_el_v204();

        private plugins.plugin_el_v204 Plugin => (plugins.plugin_el_v204)plugin;

        [Fact]
        public void ConsultarLoteRps_ListaNfse_TrazTodosOsValores()
        {
            // Situacao 4 with a ListaNfse is the shape of a batch whose NFS-e were issued.
            var resposta = Plugin.ConverteConsultarLoteRpsResposta(Le<nfse_el_v204.ConsultarLoteRpsResposta>(
                "<ConsultarLoteRpsResposta " + Ns + "><Situacao>4</Situacao><ListaNfse>" + CompNfse + "</ListaNfse></ConsultarLoteRpsResposta>"));

            Assert.Equal(4, resposta.Situacao);
            // Item holds whichever choice was read; for a ListaNfse answer it must be
            // ConsultarLoteRpsRespostaListaNfse, otherwise the cast throws and the test fails.
            var nfse = ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)resposta.Item).CompNfse[0].Nfse.InfNfse;
            Assert.Equal("15", nfse.Numero);
            Assert.Equal("AB12CD34", nfse.CodigoVerificacao);
            Assert.Equal(1.84m, nfse.ValoresNfse.ValorIss);
            // The address arrives under PrestadorServico/Endereco but is expected one level up, in
            // EnderecoPrestadorServico, so the conversion drops the PrestadorServico level.
            Assert.Equal("Rua A", nfse.EnderecoPrestadorServico.Endereco);
            var declaracao = nfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            Assert.Equal("7", declaracao.Rps.IdentificacaoRps.Numero);
            Assert.Equal("A", declaracao.Rps.IdentificacaoRps.Serie);
            var servico = declaracao.Servico;
            var valores = servico.Valores;
            // Assert.Equal on two arrays compares them element by element in order, so both lists
            // must name the fields in the same order.
            Assert.Equal(new[] { 100.00m, 1.10m, 1.20m, 1.30m, 1.40m, 1.50m, 1.60m, 1.84m, 2m, 8.00m, 3.00m },
                new[] { valores.ValorServicos, valores.ValorPis, valores.ValorCofins, valores.ValorInss, valores.ValorIr, valores.ValorCsll,
                    valores.OutrasRetencoes, valores.ValorIss, valores.Aliquota, valores.DescontoIncondicionado, valores.DescontoCondicionado });
            // Every value read from XML must also have its Specified flag set, because
            // XmlSerializer leaves out a member whose Specified flag is false when the host writes
            // the object again.
            Assert.True(valores.ValorPisSpecified && valores.ValorCofinsSpecified && valores.ValorInssSpecified && valores.ValorIrSpecified && valores.ValorCsllSpecified
                && valores.OutrasRetencoesSpecified && valores.ValorIssSpecified && valores.AliquotaSpecified && valores.DescontoIncondicionadoSpecified && valores.DescontoCondicionadoSpecified);
            // ValorDeducoes was not in the answer, so its flag must stay false; this catches a
            // conversion that sets every flag regardless of input.
            Assert.False(valores.ValorDeducoesSpecified);
            Assert.True(servico.ResponsavelRetencaoSpecified);
            Assert.Equal(1, servico.ResponsavelRetencao);
            Assert.Equal("Consultoria", servico.Discriminacao);
            // The CpfCnpj choice keeps both the value and, through ItemElementName, the element it
            // came from, here Cpf rather than Cnpj.
            Assert.Equal("12345678909", declaracao.Tomador.IdentificacaoTomador.CpfCnpj.Item);
            Assert.Equal(nfsetipos.ItemChoiceType.Cpf, declaracao.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName);
            Assert.Equal("Fulano de Tal", declaracao.Tomador.RazaoSocial);
        }

        [Fact]
        public void ConsultarLoteRps_ListaMensagemRetorno_TrazAsMensagens()
        {
            // Situacao 3 with ListaMensagemRetorno is the error shape, so Item must be a
            // ListaMensagemRetorno that keeps all three message fields.
            var resposta = Plugin.ConverteConsultarLoteRpsResposta(Le<nfse_el_v204.ConsultarLoteRpsResposta>(
                "<ConsultarLoteRpsResposta " + Ns + "><Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E86</Codigo><Mensagem>Protocolo inexistente.</Mensagem>"
                + "<Correcao>Confira o protocolo.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>"));

            var mensagem = ((nfsetipos.ListaMensagemRetorno)resposta.Item).MensagemRetorno[0];
            Assert.Equal("E86", mensagem.Codigo);
            Assert.Equal("Protocolo inexistente.", mensagem.Mensagem);
            Assert.Equal("Confira o protocolo.", mensagem.Correcao);
        }

        [Fact]
        public void ConsultarNfseRps_DaACompNfse()
        {
            // Here the CompNfse sits directly under the root, not inside a list, so Item is a
            // single tcCompNfse.
            var resposta = Plugin.ConverteConsultarNfseRpsResposta(Le<nfse_el_v204.ConsultarNfseRpsResposta>("<ConsultarNfseRpsResposta " + Ns + ">" + CompNfse + "</ConsultarNfseRpsResposta>"));

            var nfse = ((nfsetipos.tcCompNfse)resposta.Item).Nfse.InfNfse;
            Assert.Equal("15", nfse.Numero);
            Assert.Equal(1.10m, nfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Servico.Valores.ValorPis);
        }

        [Fact]
        public void ConsultarNfseFaixa_DaACompNfse()
        {
            // A range answer is read as ConsultarNfseFaixaResposta yet goes through
            // ConverteConsultarNfseResposta, and it comes out as a
            // ConsultarNfseFaixaRespostaListaNfse.
            var resposta = Plugin.ConverteConsultarNfseResposta(Le<nfse_el_v204.ConsultarNfseFaixaResposta>("<ConsultarNfseFaixaResposta " + Ns + "><ListaNfse>" + CompNfse + "</ListaNfse></ConsultarNfseFaixaResposta>"));

            var nfse = ((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)resposta.Item).CompNfse[0].Nfse.InfNfse;
            Assert.Equal("15", nfse.Numero);
            Assert.Equal("7", nfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero);
        }

        [Fact]
        public void CancelarNfse_Confirmacao_DaNumeroEDataHora()
        {
            // Confirmacao is nested inside RetCancelamento/NfseCancelamento, and its Pedido
            // repeats the identification of the cancelled NFS-e.
            var resposta = Plugin.ConverteCancelarNfseResposta(Le<nfse_el_v204.CancelarNfseResposta>("<CancelarNfseResposta " + Ns + "><RetCancelamento><NfseCancelamento><Confirmacao><Pedido>"
                + "<InfPedidoCancelamento><IdentificacaoNfse><Numero>15</Numero><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal>"
                + "<CodigoMunicipio>3550308</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido>"
                + "<DataHora>2026-12-13T10:20:30</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>"));

            var confirmacao = ((nfsetipos.RetCancelamento)resposta.Item).NfseCancelamento[0].Confirmacao;
            Assert.Equal("15", confirmacao.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            // DataHora has no offset in the text; DateTime equality ignores Kind, so only the
            // parsed date and time fields must match.
            Assert.Equal(new System.DateTime(2026, 12, 13, 10, 20, 30), confirmacao.DataHora);
        }
    }
}
