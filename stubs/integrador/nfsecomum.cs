// Stand-in for the host integrator's library (nfsecomum): the plug-in interface the host calls, its log and its
// schema validator, written from what plugin_el_v204 calls.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Schema;

namespace nfsecomum
{
    public interface IPluginSolucao
    {
        void Versao(ref string versao);
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    /// <summary>
    /// The host's log: integrador.log in the current directory, one line with date and time per call.
    /// </summary>
    public static class Log
    {
        private static readonly object trava = new object();

        public static void WriteLine(string texto)
        {
            lock (trava)
            {
                File.AppendAllText("integrador.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + texto + Environment.NewLine);
            }
        }
    }

    public static class ValidadorXml
    {
        /// <summary>
        /// Validates the document against the schema file in the program's own folder; the first error throws
        /// XmlSchemaValidationException with its message.
        /// </summary>
        public static void ValidaXML(string ns, string arquivoXsd, XmlDocument xml)
        {
            XmlSchemaSet schemas = new XmlSchemaSet();
            schemas.Add(ns, Path.Combine(AppContext.BaseDirectory, arquivoXsd));
            xml.Schemas = schemas;
            xml.Validate(null);
        }
    }
}
