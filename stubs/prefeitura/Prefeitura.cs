// Stand-in for the city's NFS-e web service (ABRASF 2.04, layout "el"), which can't be had here: a small SOAP server on
// the prefix it is given that issues, finds and cancels NFS-e for the providers of prestadores.txt, keeping them in
// memory. Start: dotnet run --project stubs/prefeitura -- http://localhost:8090/
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace prefeitura
{
    /// <summary>
    /// Answers SOAP posts on one HTTP prefix, one request at a time. The operation is the first
    /// element under the SOAP Body, and the request is the text of nfseDadosMsg parsed again as
    /// XML. Responde builds the answer, which Atende escapes into an outputXML element. Providers
    /// are read once from prestadores.txt beside the program, keyed by their first semicolon field,
    /// and a request whose first CpfCnpj is not among them gets error E314. Received RPS become
    /// Nfse objects numbered per CNPJ from 1 and kept only in memory: in Emitidas, and in lotes
    /// under a zero-padded protocol. The consult and cancel operations search those collections.
    /// Any exception, an unknown operation included, is answered with status 500 and its message as
    /// the body.
    /// </summary>
    public class Prefeitura
    {
        internal const string NS = "http://www.abrasf.org.br/nfse.xsd";

        /// <summary>
        /// The root element of the answer to each operation.
        /// </summary>
        private static readonly Dictionary<string, string> respostas = new Dictionary<string, string>
        {
            { "RecepcionarLoteRps", "EnviarLoteRpsResposta" },
            { "RecepcionarLoteRpsSincrono", "EnviarLoteRpsResposta" },
            { "ConsultarLoteRps", "ConsultarLoteRpsResposta" },
            { "ConsultarNfsePorRps", "ConsultarNfseRpsResposta" },
            { "ConsultarNfsePorFaixa", "ConsultarNfseFaixaResposta" },
            { "CancelarNfse", "CancelarNfseResposta" },
        };

        private readonly HttpListener ouvinte = new HttpListener();
        private readonly Dictionary<string, string[]> prestadores = new Dictionary<string, string[]>();
        /// <summary>
        /// The NFS-e of each batch, by "CNPJ;Protocolo".
        /// </summary>
        private readonly Dictionary<string, List<Nfse>> lotes = new Dictionary<string, List<Nfse>>();
        private int ultimoProtocolo;

        /// <summary>
        /// Every NFS-e issued, in the order issued.
        /// </summary>
        public readonly List<Nfse> Emitidas = new List<Nfse>();

        public Prefeitura(string prefixo)
        {
            ouvinte.Prefixes.Add(prefixo);
            foreach (string linha in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "prestadores.txt")))
            {
                if (!linha.StartsWith("#") && linha.Trim() != "")
                    prestadores[linha.Split(';')[0]] = linha.Split(';');
            }
        }

        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("uso: dotnet run --project stubs/prefeitura -- PREFIXO   (por exemplo http://localhost:8090/)");
                return;
            }
            new Prefeitura(args[0]).Inicia();
            Console.WriteLine("Prefeitura (stand-in) atendendo em " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening; requests are answered one at a time on a background thread.
        /// </summary>
        public void Inicia()
        {
            ouvinte.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        private void Atende()
        {
            while (true)
            {
                HttpListenerContext contexto = ouvinte.GetContext();
                string envelope;
                try
                {
                    XmlDocument soap = new XmlDocument();
                    soap.LoadXml(new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd());
                    string operacao = soap.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild.LocalName;
                    XmlDocument pedido = new XmlDocument();
                    pedido.LoadXml(soap.GetElementsByTagName("nfseDadosMsg")[0].InnerText);
                    string documento = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + Responde(operacao, pedido.DocumentElement);
                    envelope = "<S:Envelope xmlns:S=\"http://schemas.xmlsoap.org/soap/envelope/\"><S:Body><ns2:" + operacao + "Response xmlns:ns2=\"http://nfse.abrasf.org.br\"><" + operacao + "Response><outputXML>"
                        + documento.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
                        + "</outputXML></" + operacao + "Response></ns2:" + operacao + "Response></S:Body></S:Envelope>";
                }
                catch (Exception ex)
                {
                    contexto.Response.StatusCode = 500;
                    envelope = ex.Message;
                }
                byte[] corpo = Encoding.UTF8.GetBytes(envelope);
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
                contexto.Response.Close();
            }
        }

        private string Responde(string operacao, XmlElement pedido)
        {
            string raiz = respostas[operacao];
            // The provider's CPF/CNPJ is the first one in every request.
            string cnpj = Texto(pedido, "CpfCnpj");
            if (!prestadores.ContainsKey(cnpj))
                return Mensagem(raiz, "E314", "CPF/CNPJ do contribuinte inválido.", "Verifique o Documento enviado pelo Prestador na tag Prestador/CpfCnpj");

            if (operacao == "ConsultarLoteRps")
            {
                List<Nfse> lote;
                if (!lotes.TryGetValue(cnpj + ";" + Texto(pedido, "Protocolo"), out lote))
                    return Mensagem(raiz, "E86", "Número do protocolo de recebimento do lote inexistente na base de dados do município.", "Confira o número do protocolo informado.");
                return Documento(raiz, w =>
                {
                    w.WriteElementString("Situacao", NS, "4");
                    EscreveListaNfse(w, lote);
                });
            }
            if (operacao == "ConsultarNfsePorRps")
            {
                XmlElement identificacao = (XmlElement)pedido.GetElementsByTagName("IdentificacaoRps", NS)[0];
                Nfse nfse = Emitidas.LastOrDefault(n => n.Cnpj == cnpj && n.Rps == Texto(identificacao, "Numero") && n.Serie == Texto(identificacao, "Serie") && n.Tipo == Texto(identificacao, "Tipo"));
                if (nfse == null)
                    return Mensagem(raiz, "E92", "RPS não encontrado na base de dados do município.", "Confira o número, a série e o tipo do RPS.");
                return Documento(raiz, w => EscreveCompNfse(w, nfse));
            }
            if (operacao == "ConsultarNfsePorFaixa")
            {
                long inicial = long.Parse(Texto(pedido, "NumeroNfseInicial")), final = long.Parse(Texto(pedido, "NumeroNfseFinal"));
                List<Nfse> faixa = Emitidas.Where(n => n.Cnpj == cnpj && long.Parse(n.Numero) >= inicial && long.Parse(n.Numero) <= final).ToList();
                if (faixa.Count == 0)
                    return Mensagem(raiz, "E180", "Não existe NFS-e emitida na faixa informada.", "Confira os números inicial e final da faixa.");
                return Documento(raiz, w => EscreveListaNfse(w, faixa));
            }
            if (operacao == "CancelarNfse")
            {
                string numero = Texto(pedido, "Numero");
                Nfse nfse = Emitidas.FirstOrDefault(n => n.Cnpj == cnpj && n.Numero == numero);
                if (nfse == null)
                    return Mensagem(raiz, "E78", "Número da NFS-e inexistente na base de dados do município.", "Confira o número da NFS-e.");
                if (nfse.Status == 2)
                    return Mensagem(raiz, "E79", "Essa NFS-e já está cancelada.", "Confira o número da NFS-e.");
                nfse.Status = 2;
                string[] prestador = prestadores[cnpj];
                return Documento(raiz, w =>
                {
                    foreach (string elemento in new[] { "RetCancelamento", "NfseCancelamento", "Confirmacao", "Pedido", "InfPedidoCancelamento", "IdentificacaoNfse" })
                        w.WriteStartElement(elemento, NS);
                    w.WriteElementString("Numero", NS, numero);
                    w.WriteStartElement("CpfCnpj", NS);
                    w.WriteElementString("Cnpj", NS, cnpj);
                    w.WriteEndElement();
                    w.WriteElementString("InscricaoMunicipal", NS, prestador[1]);
                    w.WriteElementString("CodigoMunicipio", NS, prestador[6]);
                    w.WriteEndElement();
                    w.WriteElementString("CodigoCancelamento", NS, Texto(pedido, "CodigoCancelamento"));
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteElementString("DataHora", NS, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                    for (int i = 0; i < 3; i++)
                        w.WriteEndElement();
                });
            }

            // RecepcionarLoteRps and RecepcionarLoteRpsSincrono: one NFS-e per RPS, kept under a new protocol.
            string protocolo = (++ultimoProtocolo).ToString("D8");
            List<Nfse> novas = new List<Nfse>();
            foreach (XmlElement declaracao in pedido.GetElementsByTagName("InfDeclaracaoPrestacaoServico", NS))
            {
                novas.Add(new Nfse(cnpj, Emitidas.Count(n => n.Cnpj == cnpj) + novas.Count + 1, declaracao));
            }
            Emitidas.AddRange(novas);
            lotes[cnpj + ";" + protocolo] = novas;
            return Documento(raiz, w =>
            {
                w.WriteElementString("NumeroLote", NS, Texto(pedido, "NumeroLote"));
                w.WriteElementString("DataRecebimento", NS, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                w.WriteElementString("Protocolo", NS, protocolo);
            });
        }

        private void EscreveListaNfse(XmlWriter w, List<Nfse> notas)
        {
            w.WriteStartElement("ListaNfse", NS);
            foreach (Nfse nfse in notas)
                EscreveCompNfse(w, nfse);
            w.WriteEndElement();
        }

        /// <summary>
        /// A CompNfse in ABRASF 2.04 order, with the provider's address from the registry and the RPS declaration as
        /// it was sent, its Status the NFS-e's own.
        /// </summary>
        private void EscreveCompNfse(XmlWriter w, Nfse nfse)
        {
            // CNPJ;InscricaoMunicipal;RazaoSocial;Endereco;Numero;Bairro;CodigoMunicipio;Uf;Cep
            string[] prestador = prestadores[nfse.Cnpj];
            w.WriteStartElement("CompNfse", NS);
            w.WriteStartElement("Nfse", NS);
            w.WriteAttributeString("versao", "2.04");
            w.WriteStartElement("InfNfse", NS);
            w.WriteElementString("Numero", NS, nfse.Numero);
            w.WriteElementString("CodigoVerificacao", NS, nfse.CodigoVerificacao);
            w.WriteElementString("DataEmissao", NS, nfse.DataEmissao);
            w.WriteStartElement("ValoresNfse", NS);
            w.WriteElementString("BaseCalculo", NS, XmlConvert.ToString(nfse.BaseCalculo));
            w.WriteElementString("Aliquota", NS, XmlConvert.ToString(nfse.Aliquota));
            w.WriteElementString("ValorIss", NS, XmlConvert.ToString(nfse.ValorIss));
            w.WriteElementString("ValorLiquidoNfse", NS, XmlConvert.ToString(nfse.ValorLiquidoNfse));
            w.WriteEndElement();
            w.WriteStartElement("PrestadorServico", NS);
            w.WriteStartElement("IdentificacaoPrestador", NS);
            w.WriteStartElement("CpfCnpj", NS);
            w.WriteElementString("Cnpj", NS, nfse.Cnpj);
            w.WriteEndElement();
            w.WriteElementString("InscricaoMunicipal", NS, prestador[1]);
            w.WriteEndElement();
            w.WriteElementString("RazaoSocial", NS, prestador[2]);
            w.WriteStartElement("Endereco", NS);
            string[] campos = { "Endereco", "Numero", "Bairro", "CodigoMunicipio", "Uf", "Cep" };
            for (int i = 0; i < campos.Length; i++)
                w.WriteElementString(campos[i], NS, prestador[3 + i]);
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteStartElement("OrgaoGerador", NS);
            w.WriteElementString("CodigoMunicipio", NS, prestador[6]);
            w.WriteElementString("Uf", NS, prestador[7]);
            w.WriteEndElement();
            w.WriteStartElement("DeclaracaoPrestacaoServico", NS);
            Copia(w, nfse.Declaracao, nfse.Status);
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndElement();
        }

        /// <summary>
        /// Writes an element of the request again in the default namespace, without its prefix.
        /// </summary>
        private static void Copia(XmlWriter w, XmlElement origem, int status)
        {
            w.WriteStartElement(origem.LocalName, NS);
            foreach (XmlAttribute atributo in origem.Attributes)
            {
                if (atributo.NamespaceURI == "")
                    w.WriteAttributeString(atributo.LocalName, atributo.Value);
            }
            foreach (XmlNode filho in origem.ChildNodes)
            {
                if (filho is XmlElement elemento)
                    Copia(w, elemento, status);
                else if (origem.LocalName == "Status" && origem.ParentNode.LocalName == "Rps")
                    w.WriteString(status.ToString());
                else
                    w.WriteString(filho.Value);
            }
            w.WriteEndElement();
        }

        private static string Mensagem(string raiz, string codigo, string mensagem, string correcao)
        {
            return Documento(raiz, w =>
            {
                w.WriteStartElement("ListaMensagemRetorno", NS);
                w.WriteStartElement("MensagemRetorno", NS);
                w.WriteElementString("Codigo", NS, codigo);
                w.WriteElementString("Mensagem", NS, mensagem);
                w.WriteElementString("Correcao", NS, correcao);
                w.WriteEndElement();
                w.WriteEndElement();
            });
        }

        /// <summary>
        /// An answer document in the default ABRASF namespace, with no declaration and no white space between tags.
        /// </summary>
        private static string Documento(string raiz, Action<XmlWriter> conteudo)
        {
            StringBuilder texto = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(texto, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement(raiz, NS);
                conteudo(w);
                w.WriteEndElement();
            }
            return texto.ToString();
        }

        /// <summary>
        /// The text of the first element of that name below no, "" when there is none.
        /// </summary>
        internal static string Texto(XmlElement no, string nome)
        {
            XmlNodeList lista = no.GetElementsByTagName(nome, NS);
            return lista.Count > 0 ? lista[0].InnerText : "";
        }
    }

    /// <summary>
    /// An NFS-e the city issued from one RPS.
    /// </summary>
    public class Nfse
    {
        public readonly string Cnpj, Numero, CodigoVerificacao, DataEmissao, Rps, Serie, Tipo;
        public readonly decimal ValorServicos, BaseCalculo, Aliquota, ValorIss, ValorLiquidoNfse;
        public readonly XmlElement Declaracao;
        public int Status = 1;

        public Nfse(string cnpj, int numero, XmlElement declaracao)
        {
            Cnpj = cnpj;
            Numero = numero.ToString();
            CodigoVerificacao = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            DataEmissao = DateTime.Today.ToString("yyyy-MM-dd");
            Declaracao = declaracao;
            XmlElement identificacao = (XmlElement)declaracao.GetElementsByTagName("IdentificacaoRps", Prefeitura.NS)[0];
            Rps = Prefeitura.Texto(identificacao, "Numero");
            Serie = Prefeitura.Texto(identificacao, "Serie");
            Tipo = Prefeitura.Texto(identificacao, "Tipo");

            ValorServicos = Valor("ValorServicos");
            decimal descontoIncondicionado = Valor("DescontoIncondicionado");
            BaseCalculo = ValorServicos - Valor("ValorDeducoes") - descontoIncondicionado;
            Aliquota = Valor("Aliquota");
            ValorIss = Math.Round(BaseCalculo * Aliquota / 100, 2);
            decimal retencoes = Valor("ValorPis") + Valor("ValorCofins") + Valor("ValorInss") + Valor("ValorIr") + Valor("ValorCsll") + Valor("OutrasRetencoes");
            if (Prefeitura.Texto(declaracao, "IssRetido") == "1")
                retencoes += ValorIss;
            ValorLiquidoNfse = ValorServicos - retencoes - descontoIncondicionado - Valor("DescontoCondicionado");
        }

        private decimal Valor(string nome)
        {
            string texto = Prefeitura.Texto(Declaracao, nome);
            return texto == "" ? 0 : decimal.Parse(texto, CultureInfo.InvariantCulture);
        }
    }
}
