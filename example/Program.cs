// The start: a short host doing the integrator's part and no more. It creates the plug-in as IPluginSolucao, prints
// what Versao and RetornaURLs give, reads a host-layout XML file into the matching nfsetipos.Beltaro*Envio, calls
// the operation and prints resposta.
using System;
using System.IO;
using System.Xml.Serialization;
using nfsecomum;

namespace exemplo
{
    public static class Program
    {
        /// <summary>
        /// Each name here has a case in the switch below. A name added only here passes the check
        /// in Main, then prints just the version lines and an empty resposta.
        /// </summary>
        private static readonly string[] operacoes = { "EnviarLoteRps", "EnviarLoteRpsSincrono", "ConsultarLoteRps", "ConsultarNfseRps", "ConsultarNfse", "CancelarNfse" };

        public static void Main(string[] args)
        {
            // Needs exactly three arguments: operation, URL and file. Array.IndexOf compares
            // case-sensitively, so "consultarnfse" prints the usage line and returns before the
            // plug-in is built.
            if (args.Length != 3 || Array.IndexOf(operacoes, args[0]) < 0)
            {
                Console.WriteLine("uso: dotnet run --project example -- OPERACAO URL ARQUIVO   (OPERACAO: " + string.Join(", ", operacoes) + ")");
                return;
            }
            IPluginSolucao plugin = new plugins.plugin_el_v204();
            // These strings are passed by ref below, so each must be assigned first. resposta
            // stays "" when the plug-in writes nothing to it.
            string versao = "", producao = "", homologacao = "", resposta = "";
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);
            Console.WriteLine("Versao: " + versao);
            Console.WriteLine("URLs: producao \"" + producao + "\", homologacao \"" + homologacao + "\"");

            // No certificate: the plug-in attaches one only to https URLs.
            string url = args[1], arquivo = args[2];
            switch (args[0])
            {
                case "EnviarLoteRps":
                    plugin.BeltaroEnviarLoteRps(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(arquivo), url, null, ref resposta);
                    break;
                case "EnviarLoteRpsSincrono":
                    // The 1 and 0 fill tentativas and intervalo: a single attempt with no
                    // interval.
                    plugin.BeltaroEnviarLoteRpsSincrono(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(arquivo), url, null, 1, 0, ref resposta);
                    break;
                case "ConsultarLoteRps":
                    plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>(arquivo), url, null, ref resposta);
                    break;
                case "ConsultarNfseRps":
                    plugin.BeltaroConsultarNfseRps(Le<nfsetipos.BeltaroConsultarNfseRpsEnvio>(arquivo), url, null, ref resposta);
                    break;
                case "ConsultarNfse":
                    plugin.BeltaroConsultarNfse(Le<nfsetipos.BeltaroConsultarNfseEnvio>(arquivo), url, null, ref resposta);
                    break;
                case "CancelarNfse":
                    plugin.BeltaroCancelarNfse(Le<nfsetipos.BeltaroCancelarNfseEnvio>(arquivo), url, null, ref resposta);
                    break;
            }
            Console.WriteLine(resposta);
        }

        /// <summary>
        /// Reads the whole file into T. XmlSerializer throws InvalidOperationException when the XML
        /// is malformed or its root element's name or namespace differs from T's XmlRoot. Nothing
        /// here catches it, so Main ends with the exception.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            // The using block closes the file even when Deserialize throws.
            using (StreamReader leitor = new StreamReader(arquivo))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
            }
        }
    }
}
