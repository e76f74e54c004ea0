/*
 * Calls the handshake through IPluginSolucao and the lookup helpers through the concrete class,
 * with no network or settings involved. Versao must give "16", and RetornaURLs must empty both
 * URLs even when they arrive non-empty, which is why both start as "x". The mapping checks fix the
 * fallbacks. An unknown service item becomes Item0101, an unknown or "EX" UF becomes DF, and UF
 * matching ignores case. CompletaInscricaoMunicipal pads to seven characters, keeps longer values
 * and rejects an empty one with ArgumentException.
 */
using System;
using nfse_el_v204;
using nfsecomum;
using Xunit;

namespace plugin_el_v204.Tests
{
    // Jobs 1 and 10: the handshake and the code mappings the conversions rest on.
    public class MapeamentosTests
    {
        private readonly IPluginSolucao plugin = new plugins.plugin_el_v204();

        private plugins.plugin_el_v204 Plugin => (plugins.plugin_el_v204)plugin;

        [Fact]
        public void Handshake_DaVersaoEUrlsVazias()
        {
            string versao = "", producao = "x", homologacao = "x";
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);
            Assert.Equal("16", versao);
            Assert.Equal("", producao);
            Assert.Equal("", homologacao);
        }

        [Fact]
        public void RetornItemLista_CodigoConhecidoEDesconhecido()
        {
            Assert.Equal(tsItemListaServico.Item1401, Plugin.RetornItemLista("14.01"));
            Assert.Equal(tsItemListaServico.Item0101, Plugin.RetornItemLista("99.99"));
        }

        [Fact]
        public void SelecionaUF_IgnoraCaixaEDesconhecidaViraDF()
        {
            Assert.Equal(tsUf.SP, Plugin.SelecionaUF("sp"));
            Assert.Equal(tsUf.DF, Plugin.SelecionaUF("EX"));
        }

        [Fact]
        public void CompletaInscricaoMunicipal_CompletaComZerosERecusaVazia()
        {
            Assert.Equal("0001234", Plugin.CompletaInscricaoMunicipal("1234"));
            Assert.Equal("12345678", Plugin.CompletaInscricaoMunicipal("12345678"));
            Assert.Throws<ArgumentException>(() => Plugin.CompletaInscricaoMunicipal(""));
        }
    }
}
