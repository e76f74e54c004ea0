/*
 * Supplies what the host provides to the tests: CNPJs that select settings, a settings file, a
 * running prefeitura.Prefeitura on a free localhost port, and builders for the input objects. Url
 * and Cidade are static fields that are initialised in textual order, so Url already has its value
 * when IniciaCidade starts the city on it. Every test class uses the same Cidade and reads its
 * Emitidas list, which keeps growing for the whole run. Le and Protocolo read XML answers back
 * into host types the way the host does.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using nfsetipos;
using Xunit;

// The tests share one settings file and one city stand-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace plugin_el_v204.Tests
{
    // The host's part in the tests: its settings, its input objects and the city it talks to.
    internal static class Hospedeiro
    {
        /// <summary>
        /// Each CNPJ chooses a behaviour. CnpjDataEmissao and CnpjAjustes get settings lines in
        /// complementos.txt, and Cnpj gets none. CnpjDesconhecido is a CNPJ the city rejects with
        /// E314.
        /// </summary>
        public const string Cnpj = "11222333000181";
        public const string CnpjDataEmissao = "22333444000181";
        public const string CnpjAjustes = "33444555000181";
        public const string CnpjDesconhecido = "99888777000166";

        /// <summary>
        /// If Cidade were declared above Url, IniciaCidade would start the city with a null Url.
        /// </summary>
        public static readonly string Url = "http://localhost:" + PortaLivre() + "/";
        public static readonly prefeitura.Prefeitura Cidade = IniciaCidade();
        /// <summary>
        /// ultimoRps starts at 100, and the city keeps every issued NFS-e for the whole run, so RPS
        /// numbers must never repeat across tests.
        /// </summary>
        private static int ultimoRps = 100;

        /// <summary>
        /// ModuleInitializer runs once when the test assembly loads, before any test, so
        /// complementos.txt is already in the working directory when the first batch is converted.
        /// Each line has the form CNPJ;setting;value.
        /// </summary>
        [ModuleInitializer]
        internal static void EscreveComplementos()
        {
            File.WriteAllLines("complementos.txt", new[]
            {
                CnpjDataEmissao + ";formataDataEmissaoReposta;sim",
                CnpjAjustes + ";completarIM;sim",
                CnpjAjustes + ";formataNumero;nao",
            });
        }

        /// <summary>
        /// Binding port 0 lets the operating system choose a free port. The listener is stopped at
        /// once, so the port is only likely to be free when HttpListener or the city binds it.
        /// </summary>
        private static int PortaLivre()
        {
            TcpListener porta = new TcpListener(IPAddress.Loopback, 0);
            porta.Start();
            int numero = ((IPEndPoint)porta.LocalEndpoint).Port;
            porta.Stop();
            return numero;
        }

        /// <summary>
        /// Inicia is called here so the city is listening before the first test sends a request to
        /// Url.
        /// </summary>
        private static prefeitura.Prefeitura IniciaCidade()
        {
            var cidade = new prefeitura.Prefeitura(Url);
            cidade.Inicia();
            return cidade;
        }

        /// <summary>
        /// The URL of a city that answers its one request with that document, for answers the stand-in never gives.
        /// </summary>
        public static string CidadeQueResponde(string documento)
        {
            // Each call takes its own port, so several one-off cities can run alongside the main
            // one.
            string url = "http://localhost:" + PortaLivre() + "/";
            HttpListener ouvinte = new HttpListener();
            ouvinte.Prefixes.Add(url);
            ouvinte.Start();
            // BeginGetContext accepts a single request. The callback answers with the given
            // document as UTF-8 whatever was asked, then closes the listener, so a second request
            // to the same URL finds nothing listening.
            ouvinte.BeginGetContext(pedido =>
            {
                HttpListenerContext contexto = ouvinte.EndGetContext(pedido);
                byte[] corpo = Encoding.UTF8.GetBytes(documento);
                contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
                contexto.Response.Close();
                ouvinte.Close();
            }, null);
            return url;
        }

        public static string NovoRps()
        {
            // Interlocked.Increment returns the new value, so the first number handed out is
            // "101", and concurrent callers never get the same number.
            return Interlocked.Increment(ref ultimoRps).ToString();
        }

        /// <summary>
        /// The value is always marked as a Cnpj in the choice, which makes it serialize as a Cnpj
        /// element.
        /// </summary>
        public static tcCpfCnpj Documento(string cnpj)
        {
            return new tcCpfCnpj { Item = cnpj, ItemElementName = ItemChoiceType.Cnpj };
        }

        /// <summary>
        /// InscricaoMunicipal is fixed at "12345"; for CnpjAjustes the plugin pads it to "0012345".
        /// </summary>
        public static tcIdentificacaoPrestador Prestador(string cnpj)
        {
            return new tcIdentificacaoPrestador { CpfCnpj = Documento(cnpj), InscricaoMunicipal = "12345" };
        }

        /// <summary>
        /// Lote builds one RPS for each number given and sets QuantidadeRps to their count.
        /// ComplementoRps holds one empty entry, which tests replace to add extra values.
        /// </summary>
        public static BeltaroEnviarLoteRpsEnvio Lote(string cnpj, params string[] rps)
        {
            var lote = new BeltaroEnviarLoteRpsEnvio
            {
                EnviarLoteRpsEnvio = new EnviarLoteRpsEnvio { LoteRps = new tcLoteRps { Id = "lote1", NumeroLote = "1", CpfCnpj = Documento(cnpj), InscricaoMunicipal = "12345", QuantidadeRps = rps.Length } },
                ComplementoRps = new[] { new ComplementoRps() },
            };
            // Every RPS has Serie A, Tipo 1, today's date and ValorServicos 100.00, with PIS and
            // Aliquota flagged Specified. ExigibilidadeISS is 1 and CodigoMunicipio is 3550308,
            // and the MunicipioIncidencia test expects that code to be copied.
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps = rps.Select(numero => new tcDeclaracaoPrestacaoServico
            {
                InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico
                {
                    Rps = new tcInfRps { IdentificacaoRps = new tcIdentificacaoRps { Numero = numero, Serie = "A", Tipo = 1 }, DataEmissao = DateTime.Today, Status = 1 },
                    Competencia = DateTime.Today,
                    Servico = new tcDadosServico
                    {
                        Valores = new tcValoresDeclaracaoServico { ValorServicos = 100.00m, ValorPis = 1.10m, ValorPisSpecified = true, Aliquota = 2m, AliquotaSpecified = true },
                        IssRetido = 2, ItemListaServico = "01.01", Discriminacao = "Consultoria", CodigoMunicipio = 3550308, ExigibilidadeISS = 1,
                    },
                    Prestador = Prestador(cnpj),
                    Tomador = new tcDadosTomador
                    {
                        IdentificacaoTomador = new tcIdentificacaoTomador { CpfCnpj = new tcCpfCnpj { Item = "12345678909", ItemElementName = ItemChoiceType.Cpf } },
                        RazaoSocial = "Fulano de Tal",
                        Endereco = new tcEndereco { Endereco = "Rua B", Numero = "20", Bairro = "Centro", CodigoMunicipio = 3550308, Uf = "SP", Cep = "01002000" },
                    },
                    OptanteSimplesNacional = 2,
                    IncentivoFiscal = 2,
                },
            }).ToArray();
            return lote;
        }

        /// <summary>
        /// The request cancels the given NFS-e number with code 2. CodigoCancelamentoSpecified is
        /// set so the serializer writes the code, and the Id includes the number so each request
        /// gets its own Id.
        /// </summary>
        public static BeltaroCancelarNfseEnvio Pedido(string cnpj, string numero)
        {
            return new BeltaroCancelarNfseEnvio
            {
                CancelarNfseEnvio = new CancelarNfseEnvio
                {
                    Pedido = new tcPedidoCancelamento
                    {
                        InfPedidoCancelamento = new tcInfPedidoCancelamento
                        {
                            Id = "cancela" + numero,
                            IdentificacaoNfse = new tcIdentificacaoNfse { Numero = numero, CpfCnpj = Documento(cnpj), InscricaoMunicipal = "12345", CodigoMunicipio = 3550308 },
                            CodigoCancelamento = 2,
                            CodigoCancelamentoSpecified = true,
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Le builds a new XmlSerializer for T on each call; XML that does not match T makes
        /// Deserialize throw InvalidOperationException.
        /// </summary>
        public static T Le<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        /// <summary>
        /// The Protocolo of an EnviarLoteRpsResposta, read as the host reads it; null when it has none.
        /// </summary>
        public static string Protocolo(string resposta)
        {
            // ItemsElementName and Items are parallel arrays, so the index of the Protocolo tag in
            // one array finds its value in the other. An answer without that tag gives -1 and
            // null.
            var envio = Le<EnviarLoteRpsResposta>(resposta);
            int i = Array.IndexOf(envio.ItemsElementName, ItemsChoiceType3.Protocolo);
            return i < 0 ? null : (string)envio.Items[i];
        }
    }
}
