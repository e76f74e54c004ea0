/*
 * Turns the program's generic NFS-e request objects into nfse_el_v204 types, sends them as SOAP
 * calls and turns the replies back into generic response XML. Every send, query and cancel method
 * converts the request, serializes it with XmlSerializer, patches the declaration and root
 * namespaces by string replacement, validates it against nfse_el_v204.xsd, wraps header and
 * payload in CDATA inside a SOAP envelope, posts it through Transmite and then unescapes the
 * returned outputXML text. Batch-send replies are deserialized and converted object to object.
 * Query and cancel replies are rebuilt by concatenating text found with GetElementsByTagName.
 * Per-taxpayer settings, looked up by CPF/CNPJ, switch padding, number trimming and date
 * formatting.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using nfse_el_v204;
using nfsecomum;
using Funcoes;

namespace plugins
{
    /// <summary>
    /// Implements IPluginSolucao. The send, query and cancel methods return nothing and hand their
    /// result back only through the ref parameter resposta, which the asynchronous batch send can
    /// leave unassigned when a reply holds an empty message list.
    /// </summary>
    public class plugin_el_v204 : IPluginSolucao
    {
        /// <summary>
        /// Version number handed back by Versao. VERSAO below is the longer label written to the
        /// log at the start of each send, query and cancel method.
        /// </summary>
        private const string VERSAONOVA = "16";
        /// <summary>
        /// Only appears in log lines, so changing it affects no message sent to the service.
        /// </summary>
        private const string VERSAO = "v16 16/12/2025";
        /// <summary>
        /// Holds the cabecalho block with versaoDados 2.04 wrapped in CDATA. The same text is
        /// written out literally inside every envelope built below, so a change of header version
        /// has to be made in each of those literals as well.
        /// </summary>
        private const string CABECALHO = @"<![CDATA[<?xml version=""1.0"" encoding=""ISO-8859-1""?><ns1:cabecalho xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:ns1='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# abrasfteste/xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd abrasfteste/nfse_v2-04.xsd'> <ns1:versaoDados>2.04</ns1:versaoDados> </ns1:cabecalho>]]>";
        /// <summary>
        /// Target namespace handed to ValidadorXml.ValidaXML together with the schema file
        /// nfse_el_v204.xsd before each request is sent. It is the same URI that the rewritten
        /// request roots bind to ns1.
        /// </summary>
        private const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";

        /// <summary>
        /// Written by ConverteEnviarLoteRpsResposta whenever a Protocolo item is converted, so
        /// after a successful asynchronous or synchronous batch send it holds that batch's
        /// protocol. It lives on the instance, so a later send on the same object overwrites it.
        /// </summary>
        private string protocolo;

        #region Funções obrigatórias do componente

        /// <summary>
        /// Reports the plugin version through the ref parameter. The value is VERSAONOVA, not the
        /// log label VERSAO.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Sets both URLs to empty strings. Each send, query and cancel method instead receives its
        /// endpoint as the url argument and passes it straight to Transmite.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "";
            homologacao = "";
        }
        #endregion

        #region Funções utilizadas pelo componente

        /// <summary>
        /// Has the shape of a RemoteCertificateValidationCallback. It logs the server certificate's
        /// name and accepts the TLS connection only when no SslPolicyErrors were reported at all.
        /// </summary>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());
            // Any policy error, such as a name mismatch or an untrusted chain, makes this return
            // false, and the handshake is then refused.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Sends a batch of RPS asynchronously: it converts, serializes and rewrites the request,
        /// validates it, posts it as RecepcionarLoteRps and rewrites the reply. A reply containing
        /// ListaMensagemRetorno becomes a hand-built error list. Any other reply is deserialized as
        /// EnviarLoteRpsResposta and converted, which also stores the protocol in protocolo. There
        /// is no try block, so failures in serialization, parsing, transmission or deserialization
        /// reach the caller as exceptions.
        /// </summary>
        public void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_el_v204 " + "BeltaroEnviarLoteRps " + VERSAO);

            // Builds the schema-specific object tree. Settings such as completarIM and
            // rpsSubstituido are applied inside this conversion, before any XML exists.
            nfse_el_v204.EnviarLoteRpsEnvio envioout = ConverteEnviarLoteRpsEnvio(envio);

            //Serialização
            Stream stream = new MemoryStream(512000);
            // The string replacements below expect the serializer output to start with a
            // declaration carrying only the version, and a root carrying xmlns:xsi, xmlns:xsd and
            // a default xmlns. If a literal does not match, Replace silently leaves the text
            // unchanged.
            XmlSerializer serializer = new XmlSerializer(envioout.GetType());
            serializer.Serialize(stream, envioout);
            // Rewinds to position zero so that the following Read returns the serialized bytes
            // from the start instead of nothing.
            stream.Seek(0, SeekOrigin.Begin);

            // The buffer is sized from the stream length. One Read fills it, because a
            // MemoryStream returns every remaining byte in a single call.
            byte[] buf = new byte[stream.Length];
            stream.Read(buf, 0, (int)stream.Length);

            // Decodes the bytes as UTF-8. From here on the request is handled as a .NET string,
            // and every change is plain text replacement.
            string enviostr = System.Text.Encoding.UTF8.GetString(buf);
            // Declares ISO-8859-1 in the prolog. Only the text of the declaration changes; the
            // whole envelope is later encoded as UTF-8 bytes by Transmite.
            enviostr = enviostr.Replace("<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>");
            // Replaces the root's default namespace with an ns1 prefix bound to the ABRASF
            // namespace, plus ns2 for xmldsig and a schemaLocation. Because the default xmlns
            // disappears, every element must carry the ns1: prefix added a few steps later, or it
            // would fall into no namespace.
            enviostr = enviostr.Replace("<EnviarLoteRpsEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<EnviarLoteRpsEnvio xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:ns1='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd nfse_v2-04.xsd'>");
            // Same rewrite for a root whose xmlns:xsd comes before xmlns:xsi; only one of the two
            // literals can match. This variant declares the prefix as el, and the later Replace of
            // xmlns:el= renames it to ns1, so both variants end with the same declaration.
            enviostr = enviostr.Replace("<EnviarLoteRpsEnvio xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<EnviarLoteRpsEnvio xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:el='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd nfse_v2-04.xsd'>");

            // Prefixes every less-than sign, which covers start tags, end tags and the declaration
            // alike. Example: <LoteRps> becomes <ns1:LoteRps>, while </LoteRps> becomes
            // <ns1:/LoteRps> and <?xml becomes <ns1:?xml; the next two replacements repair those
            // two cases. Text content is unaffected, because the serializer escapes a literal
            // less-than sign in values as &lt;.
            enviostr = enviostr.Replace("<", "<ns1:");
            enviostr = enviostr.Replace("<ns1:?xml", "<?xml");
            enviostr = enviostr.Replace("<ns1:/", "</ns1:");
            // Runs after the prefixing, because that step only touches text right after a
            // less-than sign and leaves attribute names such as xmlns:el alone.
            enviostr = enviostr.Replace("xmlns:el=", "xmlns:ns1=");
            Log.WriteLine("ENVIO convertido\r\n" + enviostr);

            // Parsing the rewritten text is the first check that the replacements produced
            // well-formed XML with every prefix declared. A mismatch throws XmlException here,
            // before any network traffic.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(enviostr);
            // OuterXml re-serializes the parsed document together with its declaration. That text
            // is validated next and then embedded, unescaped, in a CDATA section of nfseDadosMsg,
            // after the fixed cabecalho in nfseCabecMsg. A CDATA section ends at the first ]]>, so
            // the payload must never contain that sequence.
            enviostr = xml.OuterXml;

            //Validação
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_el_v204.xsd", xml);

            //Envelopamento
            string soap = "<soapenv:Envelope xmlns:nfse=\"http://nfse.abrasf.org.br\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body><nfse:RecepcionarLoteRps><nfse:RecepcionarLoteRpsRequest><nfseCabecMsg><![CDATA[<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><ns1:cabecalho xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:ns1='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# abrasfteste/xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd abrasfteste/nfse_v2-04.xsd'> <ns1:versaoDados>2.04</ns1:versaoDados> </ns1:cabecalho>]]></nfseCabecMsg><nfseDadosMsg><![CDATA[" + enviostr + "]]></nfseDadosMsg></nfse:RecepcionarLoteRpsRequest></nfse:RecepcionarLoteRps></soapenv:Body></soapenv:Envelope>";

            //Transmissão
            string resp = Transmite(url, certificado, "RecepcionarLoteRps", soap);
            // The replacements below expect the result document to arrive escaped as text inside
            // outputXML of a RecepcionarLoteRpsResponse. They turn that text back into markup and
            // strip the SOAP wrapper, so that only the result document remains.
            Log.WriteLine("RESPOSTA\r\n" + resp);
            //ao que this like, timespm que retornava 'EnviarLoteRpsResposta' passou a retornar 'outputXML'
            resp = resp.Replace("&gt;&lt;/", "></").Replace("ns2:", "");
            // Unescaping works on neighbouring entities, not as a general decode. Trace for
            // ?&gt;&lt;R&gt;&lt;P&gt;1&lt;/P&gt;&lt;/R&gt;: the first step turned &gt;&lt;/R into
            // ></R; this step gives ?><R><P&gt;1&lt;/P></R&gt;; the &lt;/ step gives 1</P>; the
            // last step turns the remaining &gt; into >, ending with ?><R><P>1</P></R>. A start
            // tag loses its &lt; only when &gt; stands right before it, so the reply must have
            // nothing between a closing bracket and the next start tag.
            resp = resp.Replace("&gt;&lt;", "><");
            resp = resp.Replace("&lt;/", "</");
            // After this line the wrapper's own "?&gt;" has become "?>" while its "&lt;?xml" is
            // still escaped. The wrapper literals below are written for exactly that
            // half-unescaped state, so they must run after these replacements.
            resp = resp.Replace("&gt;", ">");
            // Removes the opening wrapper up to the inner declaration, so that the text starts at
            // the result's root. The operation tags in the literal are unprefixed because the
            // first step's ns2: removal already stripped them. xmlns:ns2= survives that removal,
            // since there ns2 is followed by = and not by a colon. If the wrapper differs by a
            // single character, Replace removes nothing and the wrapper elements stay around the
            // result.
            resp = resp.Replace(@"<S:Envelope xmlns:S=""http://schemas.xmlsoap.org/soap/envelope/""><S:Body><RecepcionarLoteRpsResponse xmlns:ns2=""http://nfse.abrasf.org.br""><RecepcionarLoteRpsResponse><outputXML>&lt;?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>", "");
            // Removes the closing part of the wrapper. It runs independently of the opening
            // removal, so either one can match without the other.
            resp = resp.Replace("</outputXML></RecepcionarLoteRpsResponse></RecepcionarLoteRpsResponse></S:Body></S:Envelope>", "");
            // Drops an empty ListaMensagemRetorno that follows Protocolo. Without this step, a
            // successful reply carrying an empty list would still be found by the
            // ListaMensagemRetorno check below and be reported as an error list instead of being
            // deserialized.
            resp = resp.Replace("</Protocolo><ListaMensagemRetorno/></EnviarLoteRpsResposta>", "</Protocolo></EnviarLoteRpsResposta>");
            // Same as the first wrapper removal, for a reply whose inner declaration names
            // ISO-8859-1. At most one of the two literals matches a given reply.
            resp = resp.Replace(@"<S:Envelope xmlns:S=""http://schemas.xmlsoap.org/soap/envelope/""><S:Body><RecepcionarLoteRpsResponse xmlns:ns2=""http://nfse.abrasf.org.br""><RecepcionarLoteRpsResponse><outputXML>&lt;?xml version=""1.0"" encoding=""ISO-8859-1"" standalone=""yes""?>", "");

            Log.WriteLine("RESPOSTA RETIRANDO CARACTERES\r\n" + resp);
            // This method has no try block around the parsing, so a reply that is still not
            // well-formed after the replacements throws XmlException to the caller.
            XmlDocument xmlResp = new XmlDocument();
            xmlResp.LoadXml(resp);
            //Se veio EnviarLoteRpsResposta quer dizer que deu tudo certo...
            string listaMsgRetorno = "";
            // GetElementsByTagName with "*" matches the local name in any namespace. The presence
            // of ListaMensagemRetorno alone selects the error path, whatever else the reply
            // contains, Protocolo included.
            XmlNodeList erros = xmlResp.GetElementsByTagName("ListaMensagemRetorno", "*");
            if (erros != null && erros.Count > 0)
            {
                // If the list element exists but holds no MensagemRetorno, neither branch assigns
                // resposta, so the caller gets back whatever the ref variable held before the
                // call.
                XmlNodeList ltr = xmlResp.GetElementsByTagName("MensagemRetorno", "*");
                if (ltr != null && ltr.Count > 0)
                {
                    for (int i = 0; i < ltr.Count; i++)
                    {
                        XmlNode xNode = ltr[i];
                        Log.WriteLine("erro: " + xNode.InnerText);
                        // Reset for each message, so that one message's fields never leak into the
                        // next.
                        string schCodigo = "", schMensagem = "", schCorrecao = "";
                        foreach (XmlNode xNode1 in xNode.ChildNodes)
                        {
                            if (xNode1.LocalName.Equals("Codigo")) schCodigo = xNode1.InnerText;
                            if (xNode1.LocalName.Equals("Mensagem")) schMensagem = xNode1.InnerText;
                            // The else branch runs for every child that is not a non-empty
                            // Correcao, so the fallback text is written repeatedly. Only a
                            // non-empty Correcao that is the last child survives. Example:
                            // children Codigo, Mensagem and Correcao "X" end with schCorrecao "X".
                            // With Correcao missing or empty, or followed by another child, the
                            // fallback text remains.
                            if (xNode1.LocalName.Equals("Correcao") && !xNode1.InnerText.Equals(""))
                            {
                                schCorrecao = xNode1.InnerText;
                            }
                            else
                            {
                                schCorrecao = "Verficiar Log do integrador para identificar erro.";
                            }
                        }
                        // Places the InnerText values straight into the markup. All three elements
                        // are always emitted, even when Codigo or Mensagem was absent and stayed
                        // empty.
                        listaMsgRetorno += "<MensagemRetorno><Codigo>" + schCodigo + "</Codigo><Mensagem>" + schMensagem + "</Mensagem><Correcao>" + schCorrecao + "</Correcao></MensagemRetorno>";
                    }
                    // The generic error response keeps only the rebuilt messages. Other elements
                    // of the reply, such as NumeroLote or Protocolo, are not carried over.
                    resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + listaMsgRetorno + "</ListaMensagemRetorno></EnviarLoteRpsResposta>";
                }
            }
            else
            {
                //Desserialização
                stream = new MemoryStream(512000);
                // When the wrapper removal matched, the inner declaration went with it. The reader
                // then sees no encoding attribute and falls back to UTF-8, which matches the bytes
                // written here.
                buf = Encoding.UTF8.GetBytes(resp);
                stream.Write(buf, 0, buf.Length);
                // Rewinds after writing, so that deserialization reads from the first byte.
                stream.Seek(0, SeekOrigin.Begin);
                XmlSerializer serializer1 = new XmlSerializer(typeof(nfse_el_v204.EnviarLoteRpsResposta));
                // XmlSerializer throws InvalidOperationException when the root element or its
                // namespace does not match EnviarLoteRpsResposta. Nothing here catches it, so it
                // reaches the caller.
                nfse_el_v204.EnviarLoteRpsResposta respOrig = (nfse_el_v204.EnviarLoteRpsResposta)serializer1.Deserialize(stream);

                // Besides mapping the item arrays, this conversion stores the protocol in the
                // protocolo field.
                nfsetipos.EnviarLoteRpsResposta respDest = ConverteEnviarLoteRpsResposta(respOrig);

                //Serialização
                stream = new MemoryStream(512000);
                // Serializes the generic response, so resposta holds XML text that starts with the
                // serializer's own declaration, not the ISO-8859-1 one used for requests.
                serializer = new XmlSerializer(respDest.GetType());
                serializer.Serialize(stream, respDest);
                stream.Seek(0, SeekOrigin.Begin);

                buf = new Byte[stream.Length];
                stream.Read(buf, 0, (int)stream.Length);
                resposta = System.Text.Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>
        /// Synchronous variant of the batch send: the request root is renamed to
        /// EnviarLoteRpsSincronoEnvio and the request is posted as RecepcionarLoteRpsSincrono. The
        /// reply goes straight to deserialization as EnviarLoteRpsResposta, with no separate branch
        /// for ListaMensagemRetorno. There is no try block, so any failure reaches the caller as an
        /// exception.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            Log.WriteLine("plugin_el_v204 " + "BeltaroEnviarLoteRpsSincrono " + VERSAO);

            nfse_el_v204.EnviarLoteRpsEnvio envioout = ConverteEnviarLoteRpsEnvio(envio);

            //Serialização
            Stream stream = new MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(envioout.GetType());
            serializer.Serialize(stream, envioout);
            stream.Seek(0, SeekOrigin.Begin);

            Byte[] buf = new Byte[stream.Length];
            stream.Read(buf, 0, (int)stream.Length);

            // Renames every occurrence, so both the start tag and the end tag of the root become
            // EnviarLoteRpsSincronoEnvio. It has to run before the root-attribute rewrite, whose
            // literal already uses the new name.
            string enviostr = System.Text.Encoding.UTF8.GetString(buf).Replace("EnviarLoteRpsEnvio", "EnviarLoteRpsSincronoEnvio");
            enviostr = enviostr.Replace("<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>");
            // Declares ns1 directly, so this method needs no later xmlns:el rename.
            enviostr = enviostr.Replace("<EnviarLoteRpsSincronoEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<EnviarLoteRpsSincronoEnvio xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:ns1='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd nfse_v2-04.xsd'>");
            // Same ns1 prefixing and repair sequence as the asynchronous send; the trace there
            // applies unchanged.
            enviostr = enviostr.Replace("<", "<ns1:");
            enviostr = enviostr.Replace("<ns1:?xml", "<?xml");
            enviostr = enviostr.Replace("<ns1:/", "</ns1:");

            Log.WriteLine("ENVIO convertido\r\n" + enviostr);

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(enviostr);
            // OuterXml gives the re-serialized text that is logged and then placed into
            // nfseDadosMsg.
            enviostr = xml.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + enviostr);

            //Validação
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_el_v204.xsd", xml);

            //Envelopamento
            string soap = "<soapenv:Envelope xmlns:nfse=\"http://nfse.abrasf.org.br\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body><nfse:RecepcionarLoteRpsSincrono><nfse:RecepcionarLoteRpsSincronoRequest><nfseCabecMsg><![CDATA[<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><ns1:cabecalho xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:ns1='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# abrasfteste/xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd abrasfteste/nfse_v2-04.xsd'> <ns1:versaoDados>2.04</ns1:versaoDados> </ns1:cabecalho>]]></nfseCabecMsg><nfseDadosMsg><![CDATA[" + enviostr + "]]></nfseDadosMsg></nfse:RecepcionarLoteRpsSincronoRequest></nfse:RecepcionarLoteRpsSincrono></soapenv:Body></soapenv:Envelope>";
            //Transmissão
            string resp = Transmite(url, certificado, "RecepcionarLoteRpsSincrono", soap);
            Log.WriteLine("RESPOSTA\r\n" + resp);
            //ao que this like, timespm que retornava 'EnviarLoteRpsResposta' passou a retornar 'outputXML'
            resp = resp.Replace("&gt;&lt;/", "></").Replace("ns2:", "");
            // Unescaping follows the same order-sensitive replacements as the asynchronous send,
            // with the wrapper literals naming RecepcionarLoteRpsSincronoResponse.
            resp = resp.Replace("&gt;&lt;", "><");
            resp = resp.Replace("&lt;/", "</");
            resp = resp.Replace("&gt;", ">");
            // Opening wrapper literal for the synchronous operation. It relies on the same
            // replacement order as the asynchronous send.
            resp = resp.Replace(@"<S:Envelope xmlns:S=""http://schemas.xmlsoap.org/soap/envelope/""><S:Body><RecepcionarLoteRpsSincronoResponse xmlns:ns2=""http://nfse.abrasf.org.br""><RecepcionarLoteRpsSincronoResponse><outputXML>&lt;?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>", "");
            resp = resp.Replace("</outputXML></RecepcionarLoteRpsSincronoResponse></RecepcionarLoteRpsSincronoResponse></S:Body></S:Envelope>", "");
            resp = resp.Replace(@"<S:Envelope xmlns:S=""http://schemas.xmlsoap.org/soap/envelope/""><S:Body><RecepcionarLoteRpsSincronoResponse xmlns:ns2=""http://nfse.abrasf.org.br""><RecepcionarLoteRpsSincronoResponse><outputXML>&lt;?xml version=""1.0"" encoding=""ISO-8859-1"" standalone=""yes""?>", "");
            Log.WriteLine("RESPOSTA RETIRANDO CARACTERES\r\n" + resp);

            //Desserialização
            stream = new MemoryStream(512000);
            // Deserializes into the same EnviarLoteRpsResposta type as the asynchronous send, so
            // the reply root has to carry that element name and namespace for XmlSerializer to
            // accept it.
            buf = Encoding.UTF8.GetBytes(resp);
            stream.Write(buf, 0, buf.Length);
            stream.Seek(0, SeekOrigin.Begin);
            XmlSerializer serializer1 = new XmlSerializer(typeof(nfse_el_v204.EnviarLoteRpsResposta));
            nfse_el_v204.EnviarLoteRpsResposta respOrig = (nfse_el_v204.EnviarLoteRpsResposta)serializer1.Deserialize(stream);

            // Converting stores the protocol in protocolo when the reply carries one, exactly as
            // in the asynchronous send.
            nfsetipos.EnviarLoteRpsResposta respDest = ConverteEnviarLoteRpsResposta(respOrig);

            //Serialização
            stream = new MemoryStream(512000);
            serializer = new XmlSerializer(typeof(nfsetipos.EnviarLoteRpsResposta));
            serializer.Serialize(stream, respDest);
            stream.Seek(0, SeekOrigin.Begin);

            buf = new Byte[stream.Length];
            stream.Read(buf, 0, (int)stream.Length);
            resposta = System.Text.Encoding.UTF8.GetString(buf);
        }

        /// <summary>
        /// Queries a batch by protocol through ConsultarLoteRps and answers with a hand-built
        /// ConsultarLoteRpsResposta. A reply holding any Numero is treated as processed (Situacao
        /// 4) and reduced to one CompNfse. Otherwise, the codes found in the reply are collected
        /// into ListaMensagemRetorno with Situacao 2 or 3. Parsing and answer building sit in a try
        /// that turns any exception into Situacao 1 with code E99, but everything up to and
        /// including transmission runs outside it.
        /// </summary>
        public void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Both settings are looked up by the provider's CPF/CNPJ before any logging. The
            // layout value is trimmed and lowercased. Either setting equal to sim, compared
            // case-insensitively, switches on the date suffix below.
            string tagLayoutPortoVelhoRO = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "layoutPortoVelhoRO").Trim().ToLower();
            string sEntrarTagDataEmissaoReposta = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "formataDataEmissaoReposta");

            Log.WriteLine("plugin_el_v204 " + "BeltaroConsultarLoteRps " + VERSAO);

            nfse_el_v204.ConsultarLoteRpsEnvio envioout = ConverteConsultarLoteRpsEnvio(envio);

            //Serialização
            Stream stream = new MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(envioout.GetType());
            serializer.Serialize(stream, envioout);
            stream.Seek(0, SeekOrigin.Begin);

            Byte[] buf = new Byte[stream.Length];
            stream.Read(buf, 0, (int)stream.Length);
            string enviostr = System.Text.Encoding.UTF8.GetString(buf);

            // Logs the serializer output before any rewriting, which lets it be compared with the
            // literals in the replacements below.
            Log.WriteLine("ENVIO convertido1\r\n" + enviostr);

            enviostr = enviostr.Replace("<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>");
            // Handles the xmlns:xsd-first order; the next line handles the xmlns:xsi-first order.
            // Both rewrite to a root that binds ns1 to the ABRASF namespace with double-quoted
            // attributes, whereas the send methods use single quotes.
            enviostr = enviostr.Replace("<ConsultarLoteRpsEnvio xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<ConsultarLoteRpsEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:ns1=\"http://www.abrasf.org.br/nfse.xsd\"  xmlns:ns2=\"http://www.w3.org/2000/09/xmldsig#\"  xsi:schemaLocation=\"http://www.abrasf.org.br/nfse.xsd nfse_v2-04.xsd http://www.w3.org/2000/09/xmldsig# xmldsig-core-schema20020212.xsd\">");
            enviostr = enviostr.Replace("<ConsultarLoteRpsEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<ConsultarLoteRpsEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:ns1=\"http://www.abrasf.org.br/nfse.xsd\"  xmlns:ns2=\"http://www.w3.org/2000/09/xmldsig#\"  xsi:schemaLocation=\"http://www.abrasf.org.br/nfse.xsd nfse_v2-04.xsd http://www.w3.org/2000/09/xmldsig# xmldsig-core-schema20020212.xsd\">");
            // Same ns1 prefixing and repair as the batch send.
            enviostr = enviostr.Replace("<", "<ns1:");
            enviostr = enviostr.Replace("<ns1:?xml", "<?xml");
            enviostr = enviostr.Replace("<ns1:/", "</ns1:");
            Log.WriteLine("ENVIO convertido2\r\n" + enviostr);

            //Validação
            XmlDocument xml = new XmlDocument();
            // The parsed document feeds only validation. The envelope below embeds enviostr as
            // rewritten, not re-serialized through OuterXml, so the declaration and spacing reach
            // the service exactly as the replacements left them.
            xml.LoadXml(enviostr);
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_el_v204.xsd", xml);

            //Envelopamento
            string soap = "<soapenv:Envelope xmlns:nfse=\"http://nfse.abrasf.org.br\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body><nfse:ConsultarLoteRps><nfse:ConsultarLoteRpsRequest><nfseCabecMsg><![CDATA[<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><ns1:cabecalho xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:ns1='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# abrasfteste/xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd abrasfteste/nfse_v2-04.xsd'> <ns1:versaoDados>2.04</ns1:versaoDados> </ns1:cabecalho>]]></nfseCabecMsg><nfseDadosMsg><![CDATA[" + enviostr + "]]></nfseDadosMsg></nfse:ConsultarLoteRpsRequest></nfse:ConsultarLoteRps></soapenv:Body></soapenv:Envelope>";

            //Transmissão
            string resp = Transmite(url, certificado, "ConsultarLoteRps", soap);
            Log.WriteLine("RESPOSTA\r\n" + resp);
            //ao que this like, timespm que retornava 'EnviarLoteRpsResposta' passou a retornar 'outputXML'
            resp = resp.Replace("&gt;&lt;/", "></").Replace("ns2:", "");
            // Unescaping and unwrapping work as in the batch send; here the wrapper literals name
            // ConsultarLoteRpsResponse.
            resp = resp.Replace("&gt;&lt;", "><");
            resp = resp.Replace("&lt;/", "</");
            resp = resp.Replace("&gt;", ">");
            resp = resp.Replace(@"<S:Envelope xmlns:S=""http://schemas.xmlsoap.org/soap/envelope/""><S:Body><ConsultarLoteRpsResponse xmlns:ns2=""http://nfse.abrasf.org.br""><ConsultarLoteRpsResponse><outputXML>&lt;?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>", "");
            resp = resp.Replace("</outputXML></ConsultarLoteRpsResponse></ConsultarLoteRpsResponse></S:Body></S:Envelope>", "");
            resp = resp.Replace(@"<S:Envelope xmlns:S=""http://schemas.xmlsoap.org/soap/envelope/""><S:Body><ConsultarLoteRpsResponse xmlns:ns2=""http://nfse.abrasf.org.br""><ConsultarLoteRpsResponse><outputXML>&lt;?xml version=""1.0"" encoding=""ISO-8859-1"" standalone=""yes""?>", "");
            Log.WriteLine("RESPOSTA RETIRANDO CARACTERES\r\n" + resp);

            // Only what follows is guarded. Any exception while parsing or building the answer,
            // including a missing node read by index, produces the fixed Situacao 1 response.
            try
            {
                xml = new XmlDocument();
                xml.LoadXml(resp);

                XmlNodeList identificacaoRPS = xml.GetElementsByTagName("IdentificacaoRps", "*");
                // Each list holds every element with that local name anywhere in the reply, in
                // document order. For Numero, index 0 is the first Numero in the document and
                // index 2 the third, wherever they sit, so the layout of the reply decides which
                // elements those are.
                XmlNodeList lstNumero = xml.GetElementsByTagName("Numero", "*");
                XmlNodeList lstDataEmissao = xml.GetElementsByTagName("DataEmissao", "*");
                XmlNodeList lstCodigoVerificacao = xml.GetElementsByTagName("CodigoVerificacao", "*");
                XmlNodeList lstSimplesNacional = xml.GetElementsByTagName("OptanteSimplesNacional", "*");
                XmlNodeList lstIncentivoFiscal = xml.GetElementsByTagName("IncentivoFiscal", "*");
                XmlNodeList tagstatus = xml.GetElementsByTagName("Status", "*");
                // situacao stays empty unless a code is found. If the error branch finds nothing,
                // the answer carries an empty Situacao element.
                string situacao = "";
                string listaMsgRetorno = "";
                string DataEmissaoNormaliza = "";

                // The date is filled only when a setting asks for it. With
                // formataDataEmissaoReposta or layoutPortoVelhoRO equal to sim, the first
                // DataEmissao text D becomes DT00:00:00. Otherwise DataEmissaoNormaliza stays
                // empty, and the DataEmissao and Competencia elements below are emitted empty.
                if (lstDataEmissao.Count > 0)
                {
                    if ((sEntrarTagDataEmissaoReposta.Equals("sim", StringComparison.OrdinalIgnoreCase)) || (tagLayoutPortoVelhoRO.Equals("sim", StringComparison.OrdinalIgnoreCase)))
                    {
                        DataEmissaoNormaliza = lstDataEmissao[0].InnerText + "T00:00:00";
                    }
                }

                // Any Numero anywhere in the reply counts as a processed batch. Error replies are
                // told apart only by having no Numero element.
                if (lstNumero != null && lstNumero.Count > 0)
                {
                    // Only the first Numero goes through FunGenericas.retornaNumeroNfse. The RPS
                    // number at index 2 is copied as found.
                    string sNumeroNota = FunGenericas.retornaNumeroNfse(lstNumero[0].InnerText);
                    // Builds a single CompNfse with fixed Situacao 4, Serie 1 and Tipo 1. It reads
                    // CodigoVerificacao, Status and OptanteSimplesNacional at index 0 and Numero
                    // at index 2. XmlNodeList returns null for an index past the end, so a reply
                    // lacking any of them throws on InnerText and ends in the catch below.
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"nfse.xsd\"><Situacao>4</Situacao><ListaNfse>\n" +
                        "<CompNfse><Nfse><InfNfse><Numero>" + sNumeroNota + "</Numero><CodigoVerificacao>" + lstCodigoVerificacao[0].InnerText + "</CodigoVerificacao><DataEmissao>" + DataEmissaoNormaliza + "</DataEmissao>" +
                        "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + lstNumero[2].InnerText + "</Numero><Serie>1</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + DataEmissaoNormaliza + "</DataEmissao> <Status>" + tagstatus[0].InnerText + "</Status></Rps>" +
                        "<Competencia>" + DataEmissaoNormaliza + "</Competencia><OptanteSimplesNacional>" + lstSimplesNacional[0].InnerText + "</OptanteSimplesNacional></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
                }
                else
                {
                    // Error collection: several independent scans of the reply append
                    // MensagemRetorno entries to listaMsgRetorno. Each scan may overwrite
                    // situacao, so the last code examined decides its value.
                    if (lstNumero == null || lstNumero.Count == 0)
                    {
                        //consulta o erro na tag
                        //<MensagemRetorno>
                        //<Codigo>E314</Codigo>
                        //<Mensagem>CPF/CNPJ do contribuinte inválido.</Mensagem>
                        //<Correcao>Verifique o Documento enviado pelo Prestador na tag Prestador/CpfCnpj</Correcao>
                        //</MensagemRetorno>

                        XmlNodeList MensagemRetorno = xml.GetElementsByTagName("MensagemRetorno", "*");
                        XmlNodeList erroReturn = xml.GetElementsByTagName("return", "*");
                        // When the reply has neither MensagemRetorno nor a return element, a
                        // synthetic E999 entry is added first. The scans below still run and may
                        // append more entries after it.
                        if ((MensagemRetorno.Count == 0) && (erroReturn.Count == 0))
                        {
                            listaMsgRetorno = "<MensagemRetorno><Codigo>E999</Codigo>" +
                                    "<Mensagem>Resposta da Prefeitura retornada vazia</Mensagem>" +
                                    "<Correcao>Verefique se os campos enviados estão com o número corretos de caracteres a ser enviados!</Correcao>" +
                                    "</MensagemRetorno>";
                        }

                        //Bloco GERARNFSE
                        XmlNodeList erros = xml.GetElementsByTagName("Codigo", "*");
                        // Codigo and Mensagem are paired by position, so the n-th Codigo in the
                        // document is reported with the n-th Mensagem. A Codigo without a matching
                        // Mensagem makes errosmsg[i] null and ends in the catch.
                        XmlNodeList errosmsg = xml.GetElementsByTagName("Mensagem", "*");
                        XmlNodeList errocorrecao = xml.GetElementsByTagName("correcao", "*");
                        //Bloco GERARNFSEPORFAIXA OU GERARNFSE SE DÁ ERRO EM UM NÃO RETORNA ERROS DO OUTRO PAR
                        XmlNodeList errosmsgCompleto = xml.GetElementsByTagName("mensagens", "*");

                        // EL57 sets situacao 2 and any other non-blank code sets 3, with the last
                        // code winning. Example: codes E10 then EL57 give 2, while EL57 then E10
                        // give 3. Blank codes are skipped and leave situacao as it was.
                        for (int i = 0; i < erros.Count; i++)
                        {
                            //Bloco GERARNFSE
                            if (erros[i].InnerText.Trim().Equals("EL57"))
                            {
                                listaMsgRetorno += "<MensagemRetorno><Codigo>" + erros[i].InnerText + "</Codigo><Mensagem>" + errosmsg[i].InnerText + "</Mensagem></MensagemRetorno>";
                                situacao = "2";
                                Log.WriteLine("RESP " + listaMsgRetorno); //03/06/2021
                            }
                            else
                            {
                                if (!erros[i].InnerText.Trim().Equals(""))
                                {
                                    listaMsgRetorno += "<MensagemRetorno><Codigo>" + erros[i].InnerText + "</Codigo><Mensagem>" + errosmsg[i].InnerText + "</Mensagem></MensagemRetorno>";
                                    situacao = "3";
                                    Log.WriteLine("RESP " + listaMsgRetorno); //03/06/2021
                                }
                            }
                        }
                        //Bloco GERARNFSEPORFAIXA OU GERARNFSE
                        for (int i = 0; i < errosmsgCompleto.Count; i++)
                        {
                            // The mensagens elements hold code and text in one string, and empty
                            // ones are skipped. This pass runs after the Codigo pass, so its
                            // outcome overrides the situacao set there.
                            if ((errosmsgCompleto[i] != null) && (!errosmsgCompleto[i].InnerText.Equals("")))
                            {
                                // The code is the text before the first hyphen, trimmed. Example:
                                // "EL68 - texto" yields the code EL68 and keeps the whole string
                                // as Mensagem. Text without a hyphen becomes the code in full.
                                string[] lstCodigoMensagemCorrigido = errosmsgCompleto[i].InnerText.Split('-');
                                string CodigoMensagemCorrigido = lstCodigoMensagemCorrigido[0].Trim();

                                // EL68 sets situacao 2 and any other non-empty code sets 3; again
                                // the last entry decides.
                                if (CodigoMensagemCorrigido.Equals("EL68"))
                                {
                                    listaMsgRetorno += "<MensagemRetorno><Codigo>" + CodigoMensagemCorrigido + "</Codigo><Mensagem>" + errosmsgCompleto[i].InnerText + "</Mensagem></MensagemRetorno>";
                                    situacao = "2";
                                    Log.WriteLine("RESP " + listaMsgRetorno); //03/06/2021
                                }
                                else
                                {
                                    if (!CodigoMensagemCorrigido.Equals(""))
                                    {
                                        listaMsgRetorno += "<MensagemRetorno><Codigo>" + CodigoMensagemCorrigido + "</Codigo><Mensagem>" + errosmsgCompleto[i].InnerText + "</Mensagem></MensagemRetorno>";
                                        situacao = "3";
                                    }
                                }
                                Log.WriteLine("RESP " + listaMsgRetorno); //03/06/2021
                            }
                        }
                    }
                    else
                    {
                        listaMsgRetorno = "<MensagemRetorno><Codigo>E999</Codigo>" +
                            "<Mensagem>Lote ainda não processado.</Mensagem>" +
                            "<Correcao>Realize a Consulta do Lote mais tarde!</Correcao>" +
                            "</MensagemRetorno>";
                        situacao = "2";
                    }
                    // Wraps the collected entries with the Situacao left by the last scan. The
                    // list can hold only the synthetic E999 entry, or nothing at all.
                    resposta = "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>" + situacao + "</Situacao><ListaMensagemRetorno>" + listaMsgRetorno + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                }
            }
            catch (Exception ex)
            {
                // The exception message goes to the log only. The answer itself is the fixed
                // Situacao 1 / E99 text, whatever failed.
                Log.WriteLine("Erro: " + ex.Message);
                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_el_v204</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }
        }

        /// <summary>
        /// Queries the NFS-e issued for one RPS through ConsultarNfsePorRps. A reply with CompNfse
        /// is rebuilt by MontaCompNfse. Otherwise, Erro elements or the first MensagemRetorno
        /// become a ListaMensagemRetorno answer. A parse failure of the unwrapped reply escapes
        /// before the try, while failures inside it produce an answer with code E and the exception
        /// message as Correcao.
        /// </summary>
        public void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // MontaCompNfse appends the time to the date only when this setting is "sim", as in the
            // other queries.
            string tagDataEmiReposta = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, "formataDataEmissaoReposta");

            Log.WriteLine("plugin_el_v204 " + "BeltaroConsultarNfseRps " + VERSAO);

            nfse_el_v204.ConsultarNfseRpsEnvio envioout = ConverteConsultarNfseRpsEnvio(envio);

            //Serialização
            Stream stream = new MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(envioout.GetType());
            serializer.Serialize(stream, envioout);
            stream.Seek(0, SeekOrigin.Begin);

            Byte[] buf = new Byte[stream.Length];
            stream.Read(buf, 0, (int)stream.Length);
            string enviostr = Encoding.UTF8.GetString(buf);
            enviostr = enviostr.Replace("<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>");
            // Only the declaration and the root tag are rewritten for this request, and the
            // literal expects a root named ConsultarNfsePorRpsEnvio. No ns1 prefixing step follows
            // here, unlike the batch send and the batch query.
            enviostr = enviostr.Replace("<ConsultarNfsePorRpsEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<ConsultarNfsePorRpsEnvio xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:ns1='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd nfse_v2-04.xsd'>");

            Log.WriteLine("ENVIO convertido\r\n" + enviostr);

            //Validação
            XmlDocument xml = new XmlDocument();
            // The parsed document is used only for validation; enviostr goes into the envelope as
            // rewritten.
            xml.LoadXml(enviostr);
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_el_v204.xsd", xml);

            //Envelopamento
            string soap = "<soapenv:Envelope xmlns:nfse=\"http://nfse.abrasf.org.br\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body><nfse:ConsultarNfsePorRps><nfse:ConsultarNfsePorRpsRequest><nfseCabecMsg><![CDATA[<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><ns1:cabecalho xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:ns1='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# abrasfteste/xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd abrasfteste/nfse_v2-04.xsd'> <ns1:versaoDados>2.04</ns1:versaoDados> </ns1:cabecalho>]]></nfseCabecMsg><nfseDadosMsg><![CDATA[" + enviostr + "]]></nfseDadosMsg></nfse:ConsultarNfsePorRpsRequest></nfse:ConsultarNfsePorRps></soapenv:Body></soapenv:Envelope>";

            //Transmissão
            string resp = Transmite(url, certificado, "ConsultarNfsePorRps", soap);
            Log.WriteLine("RESPOSTA\r\n" + resp);
            //ao que this like, timespm que retornava 'EnviarLoteRpsResposta' passou a retornar 'outputXML'
            resp = resp.Replace("&gt;&lt;/", "></").Replace("ns2:", "");
            // Unescaping and wrapper removal work as in the batch send, with
            // ConsultarNfsePorRpsResponse in the literals.
            resp = resp.Replace("&gt;&lt;", "><");
            resp = resp.Replace("&lt;/", "</");
            resp = resp.Replace("&gt;", ">");
            resp = resp.Replace(@"<S:Envelope xmlns:S=""http://schemas.xmlsoap.org/soap/envelope/""><S:Body><ConsultarNfsePorRpsResponse xmlns:ns2=""http://nfse.abrasf.org.br""><ConsultarNfsePorRpsResponse><outputXML>&lt;?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>", "");
            resp = resp.Replace("</outputXML></ConsultarNfsePorRpsResponse></ConsultarNfsePorRpsResponse></S:Body></S:Envelope>", "");
            resp = resp.Replace(@"<S:Envelope xmlns:S=""http://schemas.xmlsoap.org/soap/envelope/""><S:Body><ConsultarNfsePorRpsResponse xmlns:ns2=""http://nfse.abrasf.org.br""><ConsultarNfsePorRpsResponse><outputXML>&lt;?xml version=""1.0"" encoding=""ISO-8859-1"" standalone=""yes""?>", "");
            Log.WriteLine("RESPOSTA RETIRANDO CARACTERES\r\n" + resp);

            // This first parse sits outside the try, so a reply that is still malformed throws to
            // the caller instead of producing the code E answer. The same text is parsed again
            // inside the try.
            XmlDocument xmlResp = new XmlDocument();
            xmlResp.LoadXml(resp);
            XmlNodeList CompNfse = null;
            XmlNodeList Erro = null;
            XmlNodeList msgretorno = null;
            try
            {
                xmlResp.LoadXml(resp);
                // CompNfse decides success. Erro is checked next, and MensagemRetorno is the last
                // resort.
                CompNfse = xmlResp.GetElementsByTagName("CompNfse", "*");
                Erro = xmlResp.GetElementsByTagName("Erro", "*");
                msgretorno = xmlResp.GetElementsByTagName("MensagemRetorno", "*");
                string respObj, respcod, respmsg, respcorr;
                if (CompNfse != null && CompNfse.Count > 0)
                {
                    // MontaCompNfse parses the raw reply text again and reads its nodes by
                    // position. The provider CPF/CNPJ selects how the NFS-e number is formatted.
                    respObj = MontaCompNfse(resp, envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, tagDataEmiReposta);

                    // The success answer carries no XML declaration, while the error answers below
                    // start with one that declares iso-8859-1.
                    resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + respObj + "</ConsultarNfseRpsResposta>";
                }
                else
                {
                    if (Erro != null && Erro.Count > 0)
                    {
                        string MsgRetorno = "";
                        // Each Erro element is read by position, with its first three children
                        // taken as code, message and correction and defaults filled in for blanks.
                        ConverteListaMensagemRetorno(Erro, out MsgRetorno);
                        resposta = @"<?xml version=""1.0"" encoding=""iso-8859-1""?><ConsultarNfseRpsResposta xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://www.abrasf.org.br/nfse.xsd""><ListaMensagemRetorno>" + MsgRetorno + @"</ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                    }
                    else
                    {
                        // Reads only the first MensagemRetorno and expects its first three
                        // children to be Codigo, Mensagem and Correcao, in that order. With no
                        // MensagemRetorno, msgretorno[0] is null and the resulting exception lands
                        // in the catch. With fewer children, ChildNodes[n] is null and the same
                        // happens.
                        respcod = msgretorno[0].ChildNodes[0].InnerText;
                        respmsg = msgretorno[0].ChildNodes[1].InnerText;
                        respcorr = msgretorno[0].ChildNodes[2].InnerText;
                        resposta = @"<?xml version=""1.0"" encoding=""iso-8859-1""?><ConsultarNfseRpsResposta xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://www.abrasf.org.br/nfse.xsd""><ListaMensagemRetorno><MensagemRetorno><Codigo>" + respcod + "</Codigo><Mensagem>" + respmsg + "</Mensagem><Correcao>" + respcorr + "</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception text including the stack trace. The answer carries only
                // ex.Message, placed in Correcao under code E.
                Log.WriteLine("Nota com erro 2: catch: " + ex.ToString());
                resposta = @"<?xml version=""1.0"" encoding=""iso-8859-1""?>" +
                    @"<ConsultarNfseRpsResposta xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://www.abrasf.org.br/nfse.xsd"">" +
                    @"<ListaMensagemRetorno>" +
                    @"<MensagemRetorno>" +
                    @"<Codigo>E</Codigo>" +
                    @"<Mensagem>Verficiar Log do integrador para identificar erro</Mensagem>" +
                    @"<Correcao>" + ex.Message + "</Correcao>" +
                    @"</MensagemRetorno>" +
                    @"</ListaMensagemRetorno>" +
                    @"</ConsultarNfseRpsResposta>";
            }
        }

        /// <summary>
        /// Queries a range of NFS-e numbers through ConsultarNfsePorFaixa. As in the batch query,
        /// any Numero in the reply counts as success, but the answer is a
        /// ConsultarNfseFaixaResposta holding a single CompNfse built from the first matches, with
        /// Serie X. Without a Numero, Codigo, Mensagem and Correcao are paired by position into
        /// ListaMensagemRetorno. Exceptions inside the try become a fixed E99 answer.
        /// </summary>
        public void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Settings are keyed by the CPF/CNPJ of the range request's provider and are used
            // exactly as in the batch query.
            string tagLayoutPortoVelhoRO = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, "layoutPortoVelhoRO").Trim().ToLower();
            string sEntrarTagDataEmissaoReposta = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, "formataDataEmissaoReposta");

            Log.WriteLine("plugin_el_v204 " + "BeltaroConsultarNfse " + VERSAO);

            // The conversion also applies the formataNumero trimming to the range limits.
            nfse_el_v204.ConsultarNfseFaixaEnvio envioout = ConverteConsultarNfseEnvio(envio);

            //Serialização
            Stream stream = new MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(envioout.GetType());
            serializer.Serialize(stream, envioout);
            stream.Seek(0, SeekOrigin.Begin);

            Byte[] buf = new Byte[stream.Length];
            stream.Read(buf, 0, (int)stream.Length);
            string enviostr = System.Text.Encoding.UTF8.GetString(buf);

            enviostr = enviostr.Replace("<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>");
            // Only the declaration and the root are rewritten, for a root named
            // ConsultarNfsePorFaixaEnvio; no ns1 prefixing follows.
            enviostr = enviostr.Replace("<ConsultarNfsePorFaixaEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<ConsultarNfsePorFaixaEnvio xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:ns1='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd nfse_v2-04.xsd'>");

            Log.WriteLine("ENVIO convertido\r\n" + enviostr);


            //Validação
            XmlDocument xml = new XmlDocument();
            // Parsed only for validation; enviostr itself goes into the envelope.
            xml.LoadXml(enviostr);
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_el_v204.xsd", xml);

            //Envelopamento
            string soap = "<soapenv:Envelope xmlns:nfse=\"http://nfse.abrasf.org.br\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body><nfse:ConsultarNfsePorFaixa><nfse:ConsultarNfsePorFaixaRequest><nfseCabecMsg><![CDATA[<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><ns1:cabecalho xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:ns1='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# abrasfteste/xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd abrasfteste/nfse_v2-04.xsd'> <ns1:versaoDados>2.04</ns1:versaoDados> </ns1:cabecalho>]]></nfseCabecMsg><nfseDadosMsg><![CDATA[" + enviostr + "]]></nfseDadosMsg></nfse:ConsultarNfsePorFaixaRequest></nfse:ConsultarNfsePorFaixa></soapenv:Body></soapenv:Envelope>";

            //Transmissão
            string resp = Transmite(url, certificado, "ConsultarNfsePorFaixa", soap);
            Log.WriteLine("RESPOSTA\r\n" + resp);
            //ao que this like, timespm que retornava 'EnviarLoteRpsResposta' passou a retornar 'outputXML'
            resp = resp.Replace("&gt;&lt;/", "></").Replace("ns2:", "");
            // Same unescaping and unwrapping as the batch send, with ConsultarNfsePorFaixaResponse
            // in the literals.
            resp = resp.Replace("&gt;&lt;", "><");
            resp = resp.Replace("&lt;/", "</");
            resp = resp.Replace("&gt;", ">");
            resp = resp.Replace(@"<S:Envelope xmlns:S=""http://schemas.xmlsoap.org/soap/envelope/""><S:Body><ConsultarNfsePorFaixaResponse xmlns:ns2=""http://nfse.abrasf.org.br""><ConsultarNfsePorFaixaResponse><outputXML>&lt;?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>", "");
            resp = resp.Replace("</outputXML></ConsultarNfsePorFaixaResponse></ConsultarNfsePorFaixaResponse></S:Body></S:Envelope>", "");
            resp = resp.Replace(@"<S:Envelope xmlns:S=""http://schemas.xmlsoap.org/soap/envelope/""><S:Body><ConsultarNfsePorFaixaResponse xmlns:ns2=""http://nfse.abrasf.org.br""><ConsultarNfsePorFaixaResponse><outputXML>&lt;?xml version=""1.0"" encoding=""ISO-8859-1"" standalone=""yes""?>", "");
            Log.WriteLine("RESPOSTA RETIRANDO CARACTERES\r\n" + resp);

            // Parsing and answer building are guarded here. Transmission above is not, so a
            // WebException from Transmite reaches the caller.
            try
            {
                XmlDocument xmlResp2 = new XmlDocument();
                xmlResp2.LoadXml(resp);

                // All lists gather matches from the whole reply in document order. When the range
                // returns several NFS-e, only the first matches feed the answer.
                XmlNodeList DataEmissao = xmlResp2.GetElementsByTagName("DataEmissao", "*");
                XmlNodeList lstNumero = xmlResp2.GetElementsByTagName("Numero", "*");
                XmlNodeList ltrCodigoVer = xmlResp2.GetElementsByTagName("CodigoVerificacao", "*");
                XmlNodeList ltrDataHora = xmlResp2.GetElementsByTagName("DataHora", "*");
                XmlNodeList tagstatus = xmlResp2.GetElementsByTagName("Status", "*");
                XmlNodeList tagtipo = xmlResp2.GetElementsByTagName("Tipo", "*");
                string sDatavalida = "";
                XmlNodeList ltr;
                // Same rule as the batch query: the first DataEmissao gets T00:00:00 appended only
                // when one of the two settings is sim. Otherwise the three date elements below are
                // emitted empty.
                if (DataEmissao.Count > 0)
                {
                    if ((sEntrarTagDataEmissaoReposta.Equals("sim", StringComparison.OrdinalIgnoreCase)) || (tagLayoutPortoVelhoRO.Equals("sim", StringComparison.OrdinalIgnoreCase)))
                    {
                        sDatavalida = DataEmissao[0].InnerText + "T00:00:00";
                    }
                }
                string sResposta = "";
                if (lstNumero != null && lstNumero.Count > 0)
                {
                    // Numero index 0 is the invoice number and index 2 the RPS number, as in the batch query.
                    // Serie is fixed as "X" and Tipo as 1.
                    resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaNfse><CompNfse><Nfse><InfNfse><Numero>" + lstNumero[0].InnerText + "</Numero><CodigoVerificacao>" + ltrCodigoVer[0].InnerText + "</CodigoVerificacao><DataEmissao>" + sDatavalida + "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + lstNumero[2].InnerText + "</Numero><Serie>X</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + sDatavalida +
                        "</DataEmissao><Status>" + tagstatus[0].InnerText + "</Status></Rps><Competencia>" + sDatavalida + "</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarNfseFaixaResposta>";
                }
                else
                {
                    if (lstNumero == null || lstNumero.Count == 0)
                    {
                        //consulta o erro na tag
                        //<MensagemRetorno>
                        //<Codigo>E314</Codigo>
                        //<Mensagem>CPF/CNPJ do contribuinte inválido.</Mensagem>
                        //<Correcao>Verifique o Documento enviado pelo Prestador na tag Prestador/CpfCnpj</Correcao>
                        //</MensagemRetorno>

                        ltr = xmlResp2.GetElementsByTagName("MensagemRetorno", "*");
                        // Without MensagemRetorno in the reply nothing is collected, and the
                        // answer carries an empty ListaMensagemRetorno.
                        if (ltr.Count != 0)
                        {
                            // Codigo, Mensagem and Correcao are matched by position: the n-th
                            // element of each forms one entry. A Codigo lacking either partner
                            // yields null and ends in the catch.
                            XmlNodeList erros = xmlResp2.GetElementsByTagName("Codigo", "*");
                            XmlNodeList errosmsg = xmlResp2.GetElementsByTagName("Mensagem", "*");
                            XmlNodeList errocorrecao = xmlResp2.GetElementsByTagName("Correcao", "*");
                            for (int i = 0; i < erros.Count; i++)
                            {
                                sResposta = sResposta + "<MensagemRetorno><Codigo>" + erros[i].InnerText + "</Codigo><Mensagem>" + errosmsg[i].InnerText + "</Mensagem><Correcao>" + errocorrecao[i].InnerText + "</Correcao></MensagemRetorno>";
                                Log.WriteLine("RESP " + sResposta); //03/06/2021
                            }
                        }
                    }
                    else
                    {
                        sResposta = "<MensagemRetorno><Codigo>E999</Codigo><Mensagem>Lote ainda não processado.</Mensagem><Correcao>Realize a Consulta do Lote mais tarde!</Correcao></MensagemRetorno>";
                    }
                    resposta = "<ConsultarNfseFaixaResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + sResposta + "</ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
                }
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged, and the answer is the fixed E99 text regardless of
                // the cause. The log line after the catch still records that answer.
                Log.WriteLine("Nota com erro 2: catch " + ex.Message);
                resposta = "<ConsultarNfseFaixaResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_el_v204</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
            }
            Log.WriteLine("RESPOSTA convertidaNN\r\n" + resposta);
        }

        /// <summary>
        /// Cancels one NFS-e through CancelarNfse. A reply with a Numero becomes a cancellation
        /// confirmation assembled from the reply's first matches plus the CPF/CNPJ from the
        /// request. Otherwise, each MensagemRetorno is copied with its blanks defaulted. Building
        /// and transmitting the request are unguarded, while parsing and assembling the answer are
        /// wrapped, so failures there produce a fixed E99 answer.
        /// </summary>
        public void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_el_v204 " + "BeltaroCancelarNfse " + VERSAO);

            nfse_el_v204.CancelarNfseEnvio envioout = ConverteCancelarNfseEnvio(envio);

            //Serialização
            Stream stream = new MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(envioout.GetType());
            serializer.Serialize(stream, envioout);
            stream.Seek(0, SeekOrigin.Begin);

            Byte[] buf = new Byte[stream.Length];
            stream.Read(buf, 0, (int)stream.Length);
            string enviostr = System.Text.Encoding.UTF8.GetString(buf);

            enviostr = enviostr.Replace("<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>");
            // Two literals cover both orders of xmlns:xsi and xmlns:xsd on the root, and both
            // declare ns1 directly.
            enviostr = enviostr.Replace("<CancelarNfseEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<CancelarNfseEnvio xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:ns1='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd nfse_v2-04.xsd'>");
            enviostr = enviostr.Replace("<CancelarNfseEnvio xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<CancelarNfseEnvio xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:ns1='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd nfse_v2-04.xsd'>");
            // Same ns1 prefixing and repair sequence as the batch send.
            enviostr = enviostr.Replace("<", "<ns1:");
            enviostr = enviostr.Replace("<ns1:?xml", "<?xml");
            enviostr = enviostr.Replace("<ns1:/", "</ns1:");
            enviostr = enviostr.Replace("xmlns:el=", "xmlns:ns1=");
            Log.WriteLine("ENVIO convertido\r\n" + enviostr);

            XmlDocument xml = new XmlDocument();
            // Parsed for the well-formedness check and validation only; the rewritten string is
            // what gets sent.
            xml.LoadXml(enviostr);

            ValidadorXml.ValidaXML(NAMESPACE, "nfse_el_v204.xsd", xml);
            //Envelopamento
            string soap =
            "<soapenv:Envelope xmlns:nfse=\"http://nfse.abrasf.org.br\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body><nfse:CancelarNfse><nfse:CancelarNfseRequest><nfseCabecMsg><![CDATA[<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><ns1:cabecalho xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:ns2='http://www.w3.org/2000/09/xmldsig#' xmlns:ns1='http://www.abrasf.org.br/nfse.xsd' xsi:schemaLocation='http://www.w3.org/2000/09/xmldsig# abrasfteste/xmldsig-core-schema20020212.xsd http://www.abrasf.org.br/nfse.xsd abrasfteste/nfse_v2-04.xsd'> <ns1:versaoDados>2.04</ns1:versaoDados> </ns1:cabecalho>]]></nfseCabecMsg>" +
            "<nfseDadosMsg><![CDATA[" + enviostr + "]]></nfseDadosMsg></nfse:CancelarNfseRequest></nfse:CancelarNfse></soapenv:Body></soapenv:Envelope>";

            //Transmissão
            string resp = Transmite(url, certificado, "CancelarNfse", soap);
            Log.WriteLine("RESPOSTA\r\n" + resp);
            //ao que this like, timespm que retornava 'EnviarLoteRpsResposta' passou a retornar 'outputXML'
            resp = resp.Replace("&gt;&lt;/", "></").Replace("ns2:", "");
            // Unescaping and wrapper removal work as in the batch send, with CancelarNfseResponse
            // in the literals.
            resp = resp.Replace("&gt;&lt;", "><");
            resp = resp.Replace("&lt;/", "</");
            resp = resp.Replace("&gt;", ">");
            resp = resp.Replace(@"<S:Envelope xmlns:S=""http://schemas.xmlsoap.org/soap/envelope/""><S:Body><CancelarNfseResponse xmlns:ns2=""http://nfse.abrasf.org.br""><CancelarNfseResponse><outputXML>&lt;?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>", "");
            resp = resp.Replace("</outputXML></CancelarNfseResponse></CancelarNfseResponse></S:Body></S:Envelope>", "");
            resp = resp.Replace(@"<S:Envelope xmlns:S=""http://schemas.xmlsoap.org/soap/envelope/""><S:Body><CancelarNfseResponse xmlns:ns2=""http://nfse.abrasf.org.br""><CancelarNfseResponse><outputXML>&lt;?xml version=""1.0"" encoding=""ISO-8859-1"" standalone=""yes""?>", "");
            Log.WriteLine("RESPOSTA RETIRANDO CARACTERES\r\n" + resp);

            try
            {
                XmlDocument xmlResp = new XmlDocument();
                xmlResp.LoadXml(resp);
                // These lookups use the single-argument overload, which matches the qualified
                // name. That works because the ns2: prefix was already stripped; an element with
                // any other prefix would not be found.
                XmlNodeList lstNumero = xmlResp.GetElementsByTagName("Numero");
                XmlNodeList lstDataHora = xmlResp.GetElementsByTagName("DataHora");
                XmlNodeList lstInscricaoMunicipal = xmlResp.GetElementsByTagName("InscricaoMunicipal");
                XmlNodeList lstCodigoMunicipio = xmlResp.GetElementsByTagName("CodigoMunicipio");
                // The document number in the answer comes from the request, not from the reply.
                string cnpj = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
                string respPref = resp;
                // Any Numero marks success. The confirmation fixes CodigoCancelamento to 2 and
                // always places the document under Cnpj. InscricaoMunicipal, CodigoMunicipio and
                // DataHora are read at index 0, and a missing one yields null and ends in the
                // catch.
                if (lstNumero != null && lstNumero.Count > 0)
                {
                    resposta = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + lstNumero[0].InnerText + "</Numero><CpfCnpj><Cnpj>" + cnpj + "</Cnpj></CpfCnpj>"
                        + "<InscricaoMunicipal>" + lstInscricaoMunicipal[0].InnerText + "</InscricaoMunicipal><CodigoMunicipio>" + lstCodigoMunicipio[0].InnerText + "</CodigoMunicipio></IdentificacaoNfse>"
                        + "<CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido>"
                        + "<DataHora>" + lstDataHora[0].InnerText + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";
                }
                else
                {
                    // resp is reused as the accumulator for the rebuilt messages once the reply
                    // text has been parsed. With no MensagemRetorno at all, the list stays empty.
                    XmlNodeList MsgRetorno = xmlResp.GetElementsByTagName("MensagemRetorno", "*");
                    resp = "";
                    foreach (XmlNode n in MsgRetorno)
                    {
                        // Children are taken by position as code, message and correction.
                        // ChildNodes.Item returns null for a missing position, and InnerText on
                        // that null throws into the catch.
                        string codigo = n.ChildNodes.Item(0).InnerText;
                        string mensagem = n.ChildNodes.Item(1).InnerText;
                        string correcao = n.ChildNodes.Item(2).InnerText;
                        // Blank values are defaulted in order, and Correcao falls back to the
                        // message after the message has already been defaulted. Example: when
                        // Mensagem and Correcao are both empty, both end up as the fixed text
                        // about a message not returned.
                        if (String.IsNullOrEmpty(codigo)) codigo = "E99";
                        if (String.IsNullOrEmpty(mensagem)) mensagem = "Mensagem de erro não retornada pela prefeitura!";
                        if (String.IsNullOrEmpty(correcao)) correcao = mensagem;
                        resp = (resp + "<MensagemRetorno><Codigo>" + codigo + "</Codigo>" + "<Mensagem>" + mensagem + "</Mensagem>" + "<Correcao>" + correcao + "</Correcao></MensagemRetorno>");
                    }
                    resposta = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + resp + "</ListaMensagemRetorno></CancelarNfseResposta>";
                }

                Log.WriteLine("resposta:" + resposta);
            }
            catch (Exception ex)
            {
                // Only ex.Message reaches the log; the answer is the fixed E99 text.
                Log.WriteLine("Erro 2: catch " + ex.Message);
                resposta = "<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_el_v204</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
            }
        }

        #endregion

        #region funções privadas do componente

        private string ConsultarSituacaoLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado)
        {
            string resp = "";
            return resp;
        }

        /// <summary>
        /// Turns a cancellation reply into the generic answer. If the reply has a
        /// CancelarNfseResult element, that element's text is parsed as the real document and
        /// replaces the outer one. A ListaMensagemRetorno is passed on as its inner XML. Otherwise,
        /// a confirmation is assembled from the first InscricaoMunicipal, DataHora, Numero,
        /// CodigoCancelamento and CodigoMunicipio plus the caller's CPF/CNPJ. Any exception returns
        /// an E99 answer with the exception message as Mensagem.
        /// </summary>
        private string TrataRespostaCancelarNfse(string resp, string cnpj)
        {
            try
            {
                XmlDocument xmlResp = new XmlDocument();
                xmlResp.LoadXml(resp);
                XmlNodeList CancelarNfseResult = xmlResp.GetElementsByTagName("CancelarNfseResult", "*");
                if (CancelarNfseResult != null && CancelarNfseResult.Count > 0)
                {
                    // InnerText unescapes the embedded document, so escaped markup inside
                    // CancelarNfseResult becomes parseable XML. The outer document is discarded.
                    xmlResp.LoadXml(CancelarNfseResult[0].InnerText);
                }
                XmlNodeList InscricaoMunicipal = xmlResp.GetElementsByTagName("InscricaoMunicipal", "*");
                XmlNodeList DataHora = xmlResp.GetElementsByTagName("DataHora", "*");
                XmlNodeList Numero = xmlResp.GetElementsByTagName("Numero", "*");
                XmlNodeList CodigoCancelamento = xmlResp.GetElementsByTagName("CodigoCancelamento", "*");
                XmlNodeList CodigoMunicipio = xmlResp.GetElementsByTagName("CodigoMunicipio", "*");
                XmlNodeList Sucesso = xmlResp.GetElementsByTagName("Sucesso", "*");

                XmlNodeList ListaMensagemRetorno = xmlResp.GetElementsByTagName("ListaMensagemRetorno", "*");
                // Error messages are passed through as InnerXml, so they keep their original
                // markup instead of being rebuilt.
                if (ListaMensagemRetorno != null && ListaMensagemRetorno.Count > 0)
                {
                    return "<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + ListaMensagemRetorno[0].InnerXml + "</ListaMensagemRetorno></CancelarNfseResposta>";
                }
                // Each list is read at index 0, and a missing element yields null and ends in the
                // catch. This answer begins with a declaration that carries only the version.
                return "<?xml version=\"1.0\" ?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>"
                                               + Numero[0].InnerText + "</Numero><CpfCnpj><Cnpj>" + cnpj + "</Cnpj></CpfCnpj><InscricaoMunicipal>" + InscricaoMunicipal[0].InnerText + "</InscricaoMunicipal><CodigoMunicipio>"
                                               + CodigoMunicipio[0].InnerText + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>" + CodigoCancelamento[0].InnerText + "</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>"
                                               + DataHora[0].InnerText + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";
            }
            catch (Exception ex)
            {
                Log.WriteLine("ERRO TrataRespostaCancelarNfse(): " + ex.Message);
                return "<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + ex.Message + "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
            }
        }

        /// <summary>
        /// Turns raw cancellation reply text into the generic answer. The exact text of the
        /// service-unavailable message maps to code E97. Text with any Codigo element reports only
        /// the first Codigo, Mensagem and Correcao. Anything else goes to TrataRespostaCancelarNfse
        /// with the CPF/CNPJ from the request. Parse errors and other exceptions produce a code E
        /// answer with the exception message as Correcao.
        /// </summary>
        public string ConverteCancelarNfseRespostaOrig(string respPref, nfsetipos.BeltaroCancelarNfseEnvio envio)
        {
            string resposta = "";
            try
            {
                // Compared before parsing, because this message is plain text that LoadXml would
                // reject. The match is exact and case-sensitive.
                if (respPref.Equals("Serviço indisponível no momento."))
                {
                    resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno>" +
                    "<Codigo>E97</Codigo><Mensagem>" + respPref + "</Mensagem><Correcao> Tente novamente mais tarde!</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
                    return resposta;
                }

                XmlDocument xmlResp = new XmlDocument();
                XmlNodeList daListaDeMensagens = null;
                XmlNodeList lstCodigo = null;
                XmlNodeList lstMensagem = null;
                XmlNodeList lstCorrecao = null;

                xmlResp.LoadXml(respPref);

                daListaDeMensagens = xmlResp.GetElementsByTagName("ListaMensagemRetorno", "*");
                lstCodigo = xmlResp.GetElementsByTagName("Codigo", "*");
                lstMensagem = xmlResp.GetElementsByTagName("Mensagem", "*");
                lstCorrecao = xmlResp.GetElementsByTagName("Correcao", "*");

                // Only the first message is reported, even when several are present. Mensagem and
                // Correcao at index 0 must exist, or the null from the indexer ends in the catch.
                if (lstCodigo != null && lstCodigo.Count > 0)
                {
                    resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" +
                    "<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                    "<ListaMensagemRetorno>" +
                    "<MensagemRetorno>" +
                    "<Codigo>" + lstCodigo[0].InnerText + "</Codigo>" +
                    "<Mensagem>" + lstMensagem[0].InnerText + "</Mensagem>" +
                    "<Correcao>" + lstCorrecao[0].InnerText + "</Correcao>" +
                    "</MensagemRetorno>" +
                    "</ListaMensagemRetorno>" +
                    "</CancelarNfseResposta>";
                }
                else
                {
                    resposta = TrataRespostaCancelarNfse(respPref, envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item);
                }

            }
            catch (Exception ex)
            {
                Log.WriteLine("Nota com erro 2: catch: " + ex.Message);
                resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                    "<ListaMensagemRetorno>" +
                    "<MensagemRetorno>" +
                    "<Codigo>E</Codigo>" +
                    "<Mensagem>Verficiar Log do integrador para identificar erro</Mensagem>" +
                    "<Correcao>" + ex.Message + "</Correcao>" +
                    "</MensagemRetorno>" +
                    "</ListaMensagemRetorno>" +
                    "</CancelarNfseResposta>";
            }
            return resposta;
        }
        #endregion

        #region funções conversão de Objeto

        /// <summary>
        ///RPS
        /// </summary>
        /// <param name="orig"></param>
        /// <returns></returns>
        public nfse_el_v204.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(nfsetipos.BeltaroEnviarLoteRpsEnvio orig)
        {
            // Maps the generic batch to the nfse_el_v204 batch. Settings keyed by the batch's
            // CPF/CNPJ decide whether RpsSubstituido is filled and whether municipal registrations
            // are zero-padded. The same padding applies to the batch provider and to each RPS
            // provider.
            string rpsSubstituido = FunGenericas.BuscaComplementosConfigurador(orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "rpsSubstituido");
            string SInscricaoMunicipal = FunGenericas.BuscaComplementosConfigurador(orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "completarIM");

            //Dados iniciais
            EnviarLoteRpsEnvio dest = new EnviarLoteRpsEnvio();

            //LOTE
            dest.LoteRps = new tcLoteRps();
            // The batch Id and number are copied as given. versao is fixed at 2.04, matching the
            // versaoDados sent in the header.
            dest.LoteRps.Id = orig.EnviarLoteRpsEnvio.LoteRps.Id;
            dest.LoteRps.versao = "2.04";
            dest.LoteRps.NumeroLote = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;
            //Prestador
            dest.LoteRps.Prestador = new tcIdentificacaoPessoaEmpresa();
            dest.LoteRps.Prestador.CpfCnpj = new tcCpfCnpj();
            // A cast between the two ItemChoiceType enums converts by numeric value, so both enums
            // must list Cpf and Cnpj at the same positions.
            dest.LoteRps.Prestador.CpfCnpj.ItemElementName = (ItemChoiceType)orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName;
            String cnpj = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            dest.LoteRps.Prestador.CpfCnpj.Item = cnpj;
            dest.LoteRps.Prestador.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
            // CompletaInscricaoMunicipal throws ArgumentException for a null or empty
            // registration. With completarIM set to sim, a missing registration therefore aborts
            // the whole send.
            if (SInscricaoMunicipal.Equals("sim", StringComparison.OrdinalIgnoreCase))
                dest.LoteRps.Prestador.InscricaoMunicipal = CompletaInscricaoMunicipal(dest.LoteRps.Prestador.InscricaoMunicipal);

            //Quantidade RPS
            dest.LoteRps.QuantidadeRps = orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps;

            //Lista de RPS
            dest.LoteRps.ListaRps = new tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];
            // The array and the loop are sized by QuantidadeRps, not by the source list. The
            // source must have at least that many entries, and any beyond that count are left out.
            for (int rp = 0; rp < dest.LoteRps.QuantidadeRps; rp++)
            {
                //objeto raiz
                dest.LoteRps.ListaRps[rp] = new tcDeclaracaoPrestacaoServico();
                dest.LoteRps.ListaRps[rp].InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico();
                //Declaração de prestação de serviço 
                var decPSOut = dest.LoteRps.ListaRps[rp].InfDeclaracaoPrestacaoServico;
                // decPSOrig reads the same index rp from the source list, so the i-th source RPS
                // becomes the i-th output RPS.
                var decPSOrig = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[rp].InfDeclaracaoPrestacaoServico;

                decPSOut.Rps = new tcInfRps();
                //Mapeando tag rps (infRps) RPS
                var rpsOut = decPSOut.Rps;
                var rpsOrig = decPSOrig.Rps;

                decPSOut.Competencia = decPSOrig.Competencia;

                decPSOut.Servico = new tcDadosServico();
                var servicoOut = decPSOut.Servico;
                var servicoOrig = decPSOrig.Servico;

                // Id is copied as the attribute of InfRps. RpsSubstituido starts as null, so it is
                // omitted unless the setting below fills it.
                rpsOut.Id = rpsOrig.Id; //atributo
                rpsOut.IdentificacaoRps = new tcIdentificacaoRps();
                rpsOut.IdentificacaoRps.Numero = rpsOrig.IdentificacaoRps.Numero;
                rpsOut.IdentificacaoRps.Serie = rpsOrig.IdentificacaoRps.Serie;
                rpsOut.IdentificacaoRps.Tipo = rpsOrig.IdentificacaoRps.Tipo;
                rpsOut.DataEmissao = rpsOrig.DataEmissao;
                rpsOut.Status = rpsOrig.Status;
                rpsOut.RpsSubstituido = null;

                // With rpsSubstituido set to sim, a source RPS without RpsSubstituido throws
                // NullReferenceException on the first read. That exception is caught and logged,
                // and the element is reset to null, so the batch still goes out without it.
                if (rpsSubstituido.Equals("sim", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        decPSOut.Rps.RpsSubstituido = new tcIdentificacaoRps();
                        decPSOut.Rps.RpsSubstituido.Numero = rpsOrig.RpsSubstituido.Numero;
                        decPSOut.Rps.RpsSubstituido.Serie = rpsOrig.RpsSubstituido.Serie;
                        decPSOut.Rps.RpsSubstituido.Tipo = rpsOrig.RpsSubstituido.Tipo;
                    }
                    catch (NullReferenceException ex)
                    {
                        Log.WriteLine("Erro ao preencher a tag <SubstituicaoRPS> " + ex.Message);
                        decPSOut.Rps.RpsSubstituido = null;
                    }
                }

                decPSOut.RegimeEspecialTributacaoSpecified = decPSOrig.RegimeEspecialTributacaoSpecified;
                decPSOut.RegimeEspecialTributacao = decPSOrig.RegimeEspecialTributacao;
                decPSOut.OptanteSimplesNacional = decPSOrig.OptanteSimplesNacional;
                decPSOut.IncentivoFiscal = decPSOrig.IncentivoFiscal;

                servicoOut.Valores = new tcValoresDeclaracaoServico();
                var valoresOut = servicoOut.Valores;
                var valoresOrig = servicoOrig.Valores;

                // Each optional amount is copied together with its Specified flag. XmlSerializer
                // omits a value whose flag is false, so the flags decide which amounts appear in
                // the request. ValorServicos is overwritten further down with the OutrasDespesas
                // increment.
                valoresOut.ValorServicos = valoresOrig.ValorServicos;
                valoresOut.ValorDeducoes = valoresOrig.ValorDeducoes;
                valoresOut.ValorDeducoesSpecified = valoresOrig.ValorDeducoesSpecified;
                valoresOut.ValorPis = valoresOrig.ValorPis;
                valoresOut.ValorPisSpecified = valoresOrig.ValorPisSpecified;
                valoresOut.ValorCofins = valoresOrig.ValorCofins;
                valoresOut.ValorCofinsSpecified = valoresOrig.ValorCofinsSpecified;
                valoresOut.ValorInss = valoresOrig.ValorInss;
                valoresOut.ValorInssSpecified = valoresOrig.ValorInssSpecified;
                valoresOut.ValorIr = valoresOrig.ValorIr;
                valoresOut.ValorIrSpecified = valoresOrig.ValorIrSpecified;
                valoresOut.ValorCsll = valoresOrig.ValorCsll;
                valoresOut.ValorCsllSpecified = valoresOrig.ValorCsllSpecified;
                valoresOut.OutrasRetencoes = valoresOrig.OutrasRetencoes;
                valoresOut.OutrasRetencoesSpecified = valoresOrig.OutrasRetencoesSpecified;
                valoresOut.ValorIss = valoresOrig.ValorIss;
                valoresOut.ValorIssSpecified = valoresOrig.ValorIssSpecified;
                valoresOut.Aliquota = valoresOrig.Aliquota;
                valoresOut.AliquotaSpecified = valoresOrig.AliquotaSpecified;
                valoresOut.DescontoIncondicionado = valoresOrig.DescontoIncondicionado;
                valoresOut.DescontoIncondicionadoSpecified = valoresOrig.DescontoIncondicionadoSpecified;
                valoresOut.DescontoCondicionado = valoresOrig.DescontoCondicionado;
                valoresOut.DescontoCondicionadoSpecified = valoresOrig.DescontoCondicionadoSpecified;

                servicoOut.IssRetido = servicoOrig.IssRetido;
                servicoOut.ResponsavelRetencao = servicoOrig.ResponsavelRetencao;
                servicoOut.ResponsavelRetencaoSpecified = servicoOrig.ResponsavelRetencaoSpecified;
                // The list code is matched exactly, for example 01.01. Any code that
                // RetornItemLista does not list maps to Item0101.
                servicoOut.ItemListaServico = RetornItemLista(servicoOrig.ItemListaServico);
                servicoOut.CodigoCnaeSpecified = servicoOrig.CodigoCnaeSpecified;
                servicoOut.CodigoCnae = servicoOrig.CodigoCnae;
                servicoOut.CodigoTributacaoMunicipio = servicoOrig.CodigoTributacaoMunicipio;
                // CodigoServicoNacional receives the raw list code string, the same input that
                // produced ItemListaServico above; both are logged so they can be compared.
                servicoOut.CodigoServicoNacional = servicoOrig.ItemListaServico;
                Log.WriteLine("servicoDest.CodigoServicoNacional:" + servicoOut.CodigoServicoNacional);
                Log.WriteLine("servicoOrig.ItemListaServico:" + servicoOrig.ItemListaServico);

                string sDiscriminacaoIETom = "";
                // The tomador's state registration is taken from the first ComplementoRps entry
                // for every RPS in the batch, whatever the loop index.
                if ((orig.ComplementoRps[0].InscricaoEstadualTomador != null) && (!orig.ComplementoRps[0].InscricaoEstadualTomador.Equals("")))
                {
                    sDiscriminacaoIETom = orig.ComplementoRps[0].InscricaoEstadualTomador;
                }
                // A non-empty registration is appended to the description. Example: description
                // "Serviço" and registration 123 give "Serviço Inscrição Estadual Tomador: 123".
                // When the description is empty, the first complement's Observacao takes its
                // place.
                if (!sDiscriminacaoIETom.Equals(""))
                {
                    if (!servicoOrig.Discriminacao.Equals(""))
                    {
                        servicoOut.Discriminacao = servicoOrig.Discriminacao + " Inscrição Estadual Tomador: " + sDiscriminacaoIETom;
                    }
                    else
                    {
                        servicoOut.Discriminacao = orig.ComplementoRps[0].Observacao + " Inscrição Estadual Tomador: " + sDiscriminacaoIETom;
                    }
                }
                else
                {
                    servicoOut.Discriminacao = servicoOrig.Discriminacao;
                }

                servicoOut.CodigoMunicipio = servicoOrig.CodigoMunicipio;
                servicoOut.CodigoPais = servicoOrig.CodigoPais;

                // Looks up the OutrasDespesas complement for this RPS by its number, series and
                // type.
                string sOutrasDespesas = Funcoes.FunGenericas.BuscaCampoComplementoRps(orig, "OutrasDespesas",
                    rpsOut.IdentificacaoRps.Numero, rpsOut.IdentificacaoRps.Serie, rpsOut.IdentificacaoRps.Tipo);

                // The value is parsed with Convert.ToDecimal, which follows the current culture. A
                // parse failure is logged and leaves the increment at zero. Example: ValorServicos
                // 100.00 with OutrasDespesas 15.50 gives a service value of 115.50.
                decimal di_vlrhoradicionado = new decimal(0);
                if (!sOutrasDespesas.Trim().Equals(""))
                {
                    try
                    {
                        di_vlrhoradicionado = Convert.ToDecimal(sOutrasDespesas);
                    }
                    catch
                    {
                        Log.WriteLine("ERRO: Conversão da variável sOutrasDespesas.");
                    }
                }
                valoresOut.ValorServicos = valoresOrig.ValorServicos + di_vlrhoradicionado;

                servicoOut.ExigibilidadeISS = servicoOrig.ExigibilidadeISS;
                // MunicipioIncidencia is emitted only for ExigibilidadeISS 1, 6 or 7, and then
                // equals the service's CodigoMunicipio. For any other value the flag stays false
                // and the element is left out.
                servicoOut.MunicipioIncidenciaSpecified = false;
                if (servicoOrig.ExigibilidadeISS == 1 || servicoOrig.ExigibilidadeISS == 6 || servicoOrig.ExigibilidadeISS == 7)
                {
                    servicoOut.MunicipioIncidenciaSpecified = true;
                    servicoOut.MunicipioIncidencia = servicoOrig.CodigoMunicipio;
                }

                servicoOut.NumeroProcesso = servicoOrig.NumeroProcesso;

                //decPSOut.Prestador_
                decPSOut.Prestador = new tcIdentificacaoPessoaEmpresa();
                decPSOut.Prestador.CpfCnpj = new tcCpfCnpj();
                decPSOut.Prestador.CpfCnpj.ItemElementName = (ItemChoiceType)decPSOrig.Prestador.CpfCnpj.ItemElementName;
                decPSOut.Prestador.CpfCnpj.Item = cnpj;
                decPSOut.Prestador.InscricaoMunicipal = decPSOrig.Prestador.InscricaoMunicipal;
                if (SInscricaoMunicipal.Equals("sim", StringComparison.OrdinalIgnoreCase))
                    decPSOut.Prestador.InscricaoMunicipal = CompletaInscricaoMunicipal(decPSOut.Prestador.InscricaoMunicipal);

                //decPSOut.Tomador_
                decPSOut.TomadorServico = new tcDadosTomador();
                var tomadorOut = decPSOut.TomadorServico;
                var tomadorOrig = decPSOrig.Tomador;
                // The identification and its CPF/CNPJ are copied only when present in the source,
                // so a tomador without them is sent with no identification element.
                if (tomadorOrig.IdentificacaoTomador != null)
                {
                    tomadorOut.IdentificacaoTomador = new tcIdentificacaoPessoaEmpresa();
                    if (tomadorOrig.IdentificacaoTomador.CpfCnpj != null)
                    {
                        tomadorOut.IdentificacaoTomador.CpfCnpj = new tcCpfCnpj();
                        tomadorOut.IdentificacaoTomador.CpfCnpj.ItemElementName = (nfse_el_v204.ItemChoiceType)tomadorOrig.IdentificacaoTomador.CpfCnpj.ItemElementName;
                        tomadorOut.IdentificacaoTomador.CpfCnpj.Item = tomadorOrig.IdentificacaoTomador.CpfCnpj.Item;
                    }
                    tomadorOut.IdentificacaoTomador.InscricaoMunicipal = tomadorOrig.IdentificacaoTomador.InscricaoMunicipal;
                }
                tomadorOut.RazaoSocial = tomadorOrig.RazaoSocial;

                // For ExigibilidadeISS 4, a non-null country from the matching ComplementoServicos
                // entry replaces the CodigoPais copied earlier. That entry is read at the same
                // index as the RPS.
                if (servicoOut.ExigibilidadeISS == 4)
                {
                    if (orig.ComplementoServicos[rp].Servico.CodigoPais != null)
                        servicoOut.CodigoPais = orig.ComplementoServicos[rp].Servico.CodigoPais;
                }
                if (tomadorOrig.Endereco != null)
                {
                    // Uf EX selects a foreign address that carries only the country code and an
                    // empty full-address text. Any other Uf selects a domestic address, where
                    // SelecionaUF maps unknown state codes to DF. A tomador without an address
                    // gets no address element.
                    if (!tomadorOrig.Endereco.Uf.Equals("EX"))
                    {
                        tomadorOut.Item = new tcEndereco();
                        tcEndereco enderecoOut = (tcEndereco)tomadorOut.Item;

                        enderecoOut.Endereco = tomadorOrig.Endereco.Endereco;
                        enderecoOut.Numero = tomadorOrig.Endereco.Numero;
                        enderecoOut.Complemento = tomadorOrig.Endereco.Complemento;
                        enderecoOut.Bairro = tomadorOrig.Endereco.Bairro;
                        enderecoOut.CodigoMunicipio = tomadorOrig.Endereco.CodigoMunicipio;
                        enderecoOut.Uf = SelecionaUF(tomadorOrig.Endereco.Uf);
                        enderecoOut.Cep = tomadorOrig.Endereco.Cep;
                    }
                    else
                    {
                        tomadorOut.Item = new tcEnderecoExterior();
                        tcEnderecoExterior enderecoOut = (tcEnderecoExterior)tomadorOut.Item;

                        enderecoOut.CodigoPais = tomadorOrig.Endereco.CodigoPais.ToString();
                        enderecoOut.EnderecoCompletoExterior = "";
                    }
                }

                // Intermediario is always left out of the request.
                decPSOut.Intermediario = null
                    ;
            }
            return dest;
        }

        private nfsetipos.EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(nfse_el_v204.EnviarLoteRpsResposta orig)
        {
            // Copies the choice arrays element by element. Items and ItemsElementName stay
            // parallel, so index i of one describes index i of the other. Kinds other than
            // NumeroLote, DataRecebimento, Protocolo and ListaMensagemRetorno leave both slots at
            // their defaults.
            nfsetipos.EnviarLoteRpsResposta dest = new nfsetipos.EnviarLoteRpsResposta();
            dest.Items = new object[orig.Items.Length];
            dest.ItemsElementName = new nfsetipos.ItemsChoiceType3[orig.Items.Length];
            for (int i = 0; i < orig.Items.Length; i++)
            {
                if (orig.ItemsElementName[i] == ItemsChoiceType6.NumeroLote)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.NumeroLote;
                    dest.Items[i] = orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == ItemsChoiceType6.DataRecebimento)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.DataRecebimento;
                    dest.Items[i] = orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == ItemsChoiceType6.Protocolo)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.Protocolo;
                    dest.Items[i] = orig.Items[i];
                    // The Protocolo value is also kept in the protocolo field, overwriting any
                    // earlier value on this instance.
                    protocolo = (string)orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == ItemsChoiceType6.ListaMensagemRetorno)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.ListaMensagemRetorno;
                    dest.Items[i] = new nfsetipos.ListaMensagemRetorno();
                    // Message lists are rebuilt entry by entry into generic objects rather than
                    // copied by reference.
                    ConverteListaMensagemRetorno((nfse_el_v204.ListaMensagemRetorno)orig.Items[i], (nfsetipos.ListaMensagemRetorno)dest.Items[i]);

                }
            }
            return dest;
        }

        ////////////////////////////////////////
        public nfse_el_v204.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(nfsetipos.BeltaroConsultarLoteRpsEnvio orig)
        {
            // Same provider mapping as the batch send, including zero-padding when completarIM is
            // sim; the protocol is then copied unchanged.
            string sInM = FunGenericas.BuscaComplementosConfigurador(orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "completarIM");

            //Dados iniciais
            ConsultarLoteRpsEnvio dest = new ConsultarLoteRpsEnvio();

            //Dados do prestador
            dest.Prestador = new tcIdentificacaoPessoaEmpresa();
            dest.Prestador.CpfCnpj = new tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = (ItemChoiceType)orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName;
            String cnpj = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.CpfCnpj.Item = cnpj;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            if (sInM.Equals("sim", StringComparison.OrdinalIgnoreCase))
                dest.Prestador.InscricaoMunicipal = CompletaInscricaoMunicipal(dest.Prestador.InscricaoMunicipal);

            //Protocolo
            dest.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;
            return dest;
        }

        public nfsetipos.ConsultarLoteRpsResposta ConverteConsultarLoteRpsResposta(nfse_el_v204.ConsultarLoteRpsResposta orig)
        {
            nfsetipos.ConsultarLoteRpsResposta dest = new nfsetipos.ConsultarLoteRpsResposta();
            dest.Situacao = orig.Situacao;
            // Three type checks pick the conversion. For a batch list, only the first CompNfse is
            // converted, and the output always holds exactly one entry.
            if (orig.Item.GetType() == typeof(nfse_el_v204.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_el_v204.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_el_v204.ListaMensagemRetornoLote))
            {
                dest.Item = new nfsetipos.ListaMensagemRetornoLote();
                ConverteListaMensagemRetornoLote((nfse_el_v204.ListaMensagemRetornoLote)orig.Item, (nfsetipos.ListaMensagemRetornoLote)dest.Item);
            }
            else if (orig.Item.GetType() == typeof(nfse_el_v204.ConsultarLoteRpsRespostaListaNfse))
            {
                dest.Item = new nfsetipos.ConsultarLoteRpsRespostaListaNfse();
                nfsetipos.tcCompNfse[] lista = new nfsetipos.tcCompNfse[1];
                lista[0] = new nfsetipos.tcCompNfse();
                ConsultarLoteRpsRespostaListaNfse itemOrig = (ConsultarLoteRpsRespostaListaNfse)orig.Item;
                lista[0].Nfse = new nfsetipos.tcNfse();
                // versao is set to 2.00 on the generic NFS-e, independently of the 2.04 layout
                // used in requests.
                lista[0].Nfse.versao = "2.00";
                lista[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfse_el_v204.tcInfNfse nfseOrig = itemOrig.CompNfse[0].Nfse.InfNfse;
                nfsetipos.tcInfNfse nfseDest = lista[0].Nfse.InfNfse;
                ConverteNfse(nfseOrig, nfseDest);
                ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)dest.Item).CompNfse = lista;
            }
            return dest;
        }

        public nfse_el_v204.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(nfsetipos.BeltaroConsultarNfseRpsEnvio orig)
        {
            // Maps the provider and the RPS identification; the registration is padded only when
            // completarIM is sim.
            string sInM = FunGenericas.BuscaComplementosConfigurador(orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, "completarIM");

            //Dados iniciais
            nfse_el_v204.ConsultarNfseRpsEnvio dest = new nfse_el_v204.ConsultarNfseRpsEnvio();

            //Prestador
            dest.Prestador = new tcIdentificacaoPessoaEmpresa();
            dest.Prestador.CpfCnpj = new tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = (ItemChoiceType)orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName;
            String cnpj = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.CpfCnpj.Item = cnpj;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;
            if (sInM.Equals("sim", StringComparison.OrdinalIgnoreCase))
                dest.Prestador.InscricaoMunicipal = CompletaInscricaoMunicipal(dest.Prestador.InscricaoMunicipal);

            //Identificação do RPS
            dest.IdentificacaoRps = new tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;

            return dest;
        }

        public nfsetipos.ConsultarNfseRpsResposta ConverteConsultarNfseRpsResposta(nfse_el_v204.ConsultarNfseRpsResposta orig)
        {
            nfsetipos.ConsultarNfseRpsResposta dest = new nfsetipos.ConsultarNfseRpsResposta();
            // A message list or a single CompNfse is converted. Any other item leaves dest.Item
            // unset.
            if (orig.Item.GetType() == typeof(nfse_el_v204.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_el_v204.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_el_v204.tcCompNfse))
            {
                nfsetipos.tcCompNfse lista = new nfsetipos.tcCompNfse();
                lista.Nfse = new nfsetipos.tcNfse();
                lista.Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfse_el_v204.tcInfNfse nfseOrig = ((nfse_el_v204.tcCompNfse)orig.Item).Nfse.InfNfse;
                nfsetipos.tcInfNfse nfseDest = lista.Nfse.InfNfse;
                ConverteNfse(nfseOrig, nfseDest);

                dest.Item = lista;
            }
            return dest;
        }

        public nfse_el_v204.ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(nfsetipos.BeltaroConsultarNfseEnvio orig)
        {
            // Same provider mapping and completarIM padding as the other request converters.
            string sInM = FunGenericas.BuscaComplementosConfigurador(orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, "completarIM");

            //Dados iniciais
            ConsultarNfseFaixaEnvio dest = new ConsultarNfseFaixaEnvio();

            //Prestador
            dest.Prestador = new tcIdentificacaoPessoaEmpresa();
            dest.Prestador.CpfCnpj = new tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = (ItemChoiceType)orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.ItemElementName;
            String cnpj = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.CpfCnpj.Item = cnpj;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;
            if (sInM.Equals("sim", StringComparison.OrdinalIgnoreCase))
                dest.Prestador.InscricaoMunicipal = CompletaInscricaoMunicipal(dest.Prestador.InscricaoMunicipal);

            //Faixa NFSe
            dest.Faixa = new ConsultarNfseFaixaEnvioFaixa();
            // Any formataNumero value other than nao, including an empty one, trims the range
            // limits through FormataNumero. That call drops the first four characters of numbers
            // longer than nine. Example: 1234567890123 becomes 567890123.
            string formataNumero = FunGenericas.BuscaComplementosConfigurador(orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, "formataNumero").Trim().ToLower();
            if (formataNumero.Equals("nao"))
            {
                dest.Faixa.NumeroNfseInicial = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial;
                dest.Faixa.NumeroNfseFinal = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal;
            }
            else
            {
                dest.Faixa.NumeroNfseInicial = FormataNumero(orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial);
                dest.Faixa.NumeroNfseFinal = FormataNumero(orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal);
            }

            //Página
            dest.Pagina = orig.ConsultarNfseFaixaEnvio.Pagina;

            return dest;
        }

        public nfsetipos.ConsultarNfseFaixaResposta ConverteConsultarNfseResposta(nfse_el_v204.ConsultarNfseFaixaResposta orig)
        {
            nfsetipos.ConsultarNfseFaixaResposta dest = new nfsetipos.ConsultarNfseFaixaResposta();
            // Same pattern as the batch query conversion: only the first CompNfse of a range is
            // converted.
            if (orig.Item.GetType() == typeof(nfse_el_v204.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_el_v204.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_el_v204.ConsultarNfseFaixaRespostaListaNfse))
            {
                dest.Item = new nfsetipos.ConsultarNfseFaixaRespostaListaNfse();
                nfsetipos.tcCompNfse[] lista = new nfsetipos.tcCompNfse[1];
                lista[0] = new nfsetipos.tcCompNfse();
                ConsultarNfseFaixaRespostaListaNfse itemOrig = (ConsultarNfseFaixaRespostaListaNfse)orig.Item;
                lista[0].Nfse = new nfsetipos.tcNfse();
                lista[0].Nfse.versao = "2.00";
                lista[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfse_el_v204.tcInfNfse nfseOrig = itemOrig.CompNfse[0].Nfse.InfNfse;
                nfsetipos.tcInfNfse nfseDest = lista[0].Nfse.InfNfse;
                ConverteNfse(nfseOrig, nfseDest);
                ((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)dest.Item).CompNfse = lista;
            }
            return dest;
        }

        public nfse_el_v204.CancelarNfseEnvio ConverteCancelarNfseEnvio(nfsetipos.BeltaroCancelarNfseEnvio orig)
        {
            // Uses the CPF/CNPJ of the NFS-e being cancelled as the settings key for both
            // completarIM and formataNumero.
            string sInM = FunGenericas.BuscaComplementosConfigurador(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, "completarIM");

            //Dados iniciais
            CancelarNfseEnvio dest = new CancelarNfseEnvio();

            //Dados iniciais
            dest.Pedido = new tcPedidoCancelamento();

            //Identificação do pedido
            dest.Pedido.InfPedidoCancelamento = new tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.Id = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;

            //Identificação da Nfse
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new tcCpfCnpj();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = (ItemChoiceType)orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName;
            String cnpj = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = cnpj;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            if (sInM.Equals("sim", StringComparison.OrdinalIgnoreCase))
                dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = CompletaInscricaoMunicipal(dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal);

            string formataNumero = FunGenericas.BuscaComplementosConfigurador(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, "formataNumero").Trim().ToLower();
            // As in the range query, only nao keeps the number; any other value applies
            // FormataNumero.
            if (formataNumero.Equals("nao"))
                dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            else
                dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = FormataNumero(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;

            //Código de cancelamento
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento;

            return dest;
        }

        public nfsetipos.CancelarNfseResposta ConverteCancelarNfseResposta(nfse_el_v204.CancelarNfseResposta orig)
        {
            nfsetipos.CancelarNfseResposta dest = new nfsetipos.CancelarNfseResposta();
            if (orig.Item.GetType() == typeof(nfse_el_v204.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_el_v204.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_el_v204.tcRetCancelamento))
            {
                nfse_el_v204.tcRetCancelamento itemOrig = (nfse_el_v204.tcRetCancelamento)orig.Item;
                // A cancellation result without NfseCancelamento returns an answer whose Item is
                // unset.
                if (itemOrig.NfseCancelamento == null)
                    return dest;

                nfsetipos.RetCancelamento itemDest = new nfsetipos.RetCancelamento();
                // The generic answer always holds exactly one NfseCancelamento, with versao 2.00.
                itemDest.NfseCancelamento = new nfsetipos.tcCancelamentoNfse[1];
                itemDest.NfseCancelamento[0] = new nfsetipos.tcCancelamentoNfse();
                itemDest.NfseCancelamento[0].versao = "2.00";

                nfsetipos.tcConfirmacaoCancelamento confirmacaoDest = new nfsetipos.tcConfirmacaoCancelamento();
                nfse_el_v204.tcCancelamentoNfse nfseCancelamentoOrig = itemOrig.NfseCancelamento;
                nfse_el_v204.tcConfirmacaoCancelamento confirmacaoOrig = nfseCancelamentoOrig.Confirmacao;
                // The order of the request is rebuilt only when both Pedido and
                // InfPedidoCancelamento are present; DataHora is copied either way.
                if (confirmacaoOrig.Pedido != null && confirmacaoOrig.Pedido.InfPedidoCancelamento != null)
                {
                    confirmacaoDest.Pedido = new nfsetipos.tcPedidoCancelamento();
                    confirmacaoDest.Pedido.InfPedidoCancelamento = new nfsetipos.tcInfPedidoCancelamento();
                    nfsetipos.tcInfPedidoCancelamento pedidoDest = confirmacaoDest.Pedido.InfPedidoCancelamento;
                    nfse_el_v204.tcInfPedidoCancelamento pedidoOrig = confirmacaoOrig.Pedido.InfPedidoCancelamento;

                    pedidoDest.Id = pedidoOrig.Id;
                    pedidoDest.CodigoCancelamento = pedidoOrig.CodigoCancelamento;
                    // The flag is forced on, so CodigoCancelamento is always serialized, even when
                    // its value is the default.
                    pedidoDest.CodigoCancelamentoSpecified = true;

                    if (pedidoOrig.IdentificacaoNfse != null)
                    {
                        pedidoDest.IdentificacaoNfse = new nfsetipos.tcIdentificacaoNfse();
                        if (pedidoOrig.IdentificacaoNfse.CpfCnpj != null)
                        {
                            pedidoDest.IdentificacaoNfse.CpfCnpj = new nfsetipos.tcCpfCnpj();
                            // The document is always labelled Cnpj, whatever kind the reply used.
                            pedidoDest.IdentificacaoNfse.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                            pedidoDest.IdentificacaoNfse.CpfCnpj.Item = pedidoOrig.IdentificacaoNfse.CpfCnpj.Item;
                        }
                        pedidoDest.IdentificacaoNfse.InscricaoMunicipal = pedidoOrig.IdentificacaoNfse.InscricaoMunicipal;
                        pedidoDest.IdentificacaoNfse.CodigoMunicipio = pedidoOrig.IdentificacaoNfse.CodigoMunicipio;
                        pedidoDest.IdentificacaoNfse.Numero = pedidoOrig.IdentificacaoNfse.Numero;
                    }
                }
                confirmacaoDest.DataHora = confirmacaoOrig.DataHora;
                itemDest.NfseCancelamento[0].Confirmacao = confirmacaoDest;

                dest.Item = itemDest;
            }
            return dest;
        }

        /// <summary>
        /// Converte lista de erros
        /// </summary>
        /// <param name="listadeerros"></param>
        /// <param name="msgretorno"></param>
        private void ConverteListaMensagemRetorno(XmlNodeList listadeerros, out string msgRetorno)
        {
            // Builds the message entries as text. Each node's first three children are taken by
            // position as code, message and correction, with missing children read as empty, and
            // blank values get default texts. Example: a node holding only the code E10 yields
            // Mensagem and Correcao filled with the defaults.
            msgRetorno = "";
            string val_codigo_ = "", val_codigo_mensagem = "", val_codigo_correcao = "";

            foreach (XmlNode item in listadeerros)
            {
                val_codigo_ = (item.ChildNodes.Item(0) != null) ? item.ChildNodes.Item(0).InnerText : "";
                val_codigo_mensagem = (item.ChildNodes.Item(1) != null) ? item.ChildNodes.Item(1).InnerText : "";
                val_codigo_correcao = (item.ChildNodes.Item(2) != null) ? item.ChildNodes.Item(2).InnerText : "";

                if (val_codigo_.Trim().Equals("")) val_codigo_ = "E99";
                if (val_codigo_mensagem.Trim().Equals("")) val_codigo_mensagem = "Não foi retornada mensagem de retorno!";
                if (val_codigo_correcao.Trim().Equals("")) val_codigo_correcao = "Verficar erro encontrado!";

                msgRetorno = msgRetorno +
                    "<MensagemRetorno><Codigo>" + val_codigo_ + "</Codigo><Mensagem>" + val_codigo_mensagem + "</Mensagem><Correcao>" + val_codigo_correcao + "</Correcao></MensagemRetorno>";
            }
        }

        /// <summary>
        /// Converte lista de erros
        /// </summary>
        /// <param name="orig"></param>
        /// <param name="dest"></param>
        private void ConverteListaMensagemRetorno(nfse_el_v204.ListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
        {
            // An empty or missing source list returns at once and leaves dest.MensagemRetorno
            // untouched.
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;

            dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }
        }

        /// <summary>
        /// Converte lista de erros
        /// </summary>
        /// <param name="orig"></param>
        /// <param name="dest"></param>
        private void ConverteListaMensagemRetornoLote(nfse_el_v204.ListaMensagemRetornoLote orig, nfsetipos.ListaMensagemRetornoLote dest)
        {
            // Same as above for batch messages, which also carry the identification of the RPS
            // they refer to.
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;

            dest.MensagemRetorno = new nfsetipos.tcMensagemRetornoLote[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetornoLote();
                dest.MensagemRetorno[i].IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                dest.MensagemRetorno[i].IdentificacaoRps.Numero = orig.MensagemRetorno[i].IdentificacaoRps.Numero;
                dest.MensagemRetorno[i].IdentificacaoRps.Serie = orig.MensagemRetorno[i].IdentificacaoRps.Serie;
                dest.MensagemRetorno[i].IdentificacaoRps.Tipo = orig.MensagemRetorno[i].IdentificacaoRps.Tipo;
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
            }
        }

        /// <summary>
        /// Copies an NFS-e from the service's types to the generic ones. NfseSubstituida and
        /// OutrasInformacoes are cleared, Rps.Status is set to 1, and the provider is always
        /// labelled Cnpj. When the source has no DeclaracaoPrestacaoServico, the method returns
        /// after the header fields and leaves the declaration null.
        /// </summary>
        private void ConverteNfse(nfse_el_v204.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            nfseDest.Id = nfseOrig.Id;
            nfseDest.Numero = nfseOrig.Numero;
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            nfseDest.NfseSubstituida = null;
            nfseDest.OutrasInformacoes = null;
            if (nfseOrig.ValoresNfse != null)
            {
                nfseDest.ValoresNfse = new nfsetipos.tcValoresNfse();
                nfseDest.ValoresNfse.BaseCalculo = nfseOrig.ValoresNfse.BaseCalculo;
                nfseDest.ValoresNfse.Aliquota = nfseOrig.ValoresNfse.Aliquota;
                nfseDest.ValoresNfse.AliquotaSpecified = nfseOrig.ValoresNfse.AliquotaSpecified;
                nfseDest.ValoresNfse.ValorIss = nfseOrig.ValoresNfse.ValorIss;
                nfseDest.ValoresNfse.ValorIssSpecified = nfseOrig.ValoresNfse.ValorIssSpecified;
                nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.ValoresNfse.ValorLiquidoNfse;
            }
            nfseDest.ValorCredito = nfseOrig.ValorCredito;
            nfseDest.ValorCreditoSpecified = nfseOrig.ValorCreditoSpecified;
            if (nfseOrig.PrestadorServico.Endereco != null)
            {
                nfseDest.EnderecoPrestadorServico = new nfsetipos.tcEndereco();
                nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.PrestadorServico.Endereco.Endereco;
                nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.PrestadorServico.Endereco.Numero;
                nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.PrestadorServico.Endereco.Complemento;
                nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.PrestadorServico.Endereco.Bairro;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.PrestadorServico.Endereco.CodigoMunicipio;
                nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.PrestadorServico.Endereco.Cep;
            }
            if (nfseOrig.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new nfsetipos.tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
            }
            if (nfseOrig.DeclaracaoPrestacaoServico == null)
                return;
            //InfDeclaracaoPrestacaoServico
            nfseDest.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();

            nfsetipos.tcInfDeclaracaoPrestacaoServico dest = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            nfse_el_v204.tcInfDeclaracaoPrestacaoServico orig = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;

            dest.Rps = new nfsetipos.tcInfRps();
            dest.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
            dest.Rps.IdentificacaoRps.Numero = orig.Rps.IdentificacaoRps.Numero;
            dest.Rps.IdentificacaoRps.Serie = orig.Rps.IdentificacaoRps.Serie;
            dest.Rps.IdentificacaoRps.Tipo = orig.Rps.IdentificacaoRps.Tipo;
            dest.Rps.DataEmissao = orig.Rps.DataEmissao;
            // Status is fixed to 1 rather than copied from the source.
            dest.Rps.Status = 1;
            dest.Rps.RpsSubstituido = null;
            dest.Competencia = orig.Competencia;

            // Service data and its amounts are copied only when present. Each optional amount
            // keeps its Specified flag, so absent amounts stay omitted on serialization.
            if (orig.Servico != null)
            {
                dest.Servico = new nfsetipos.tcDadosServico();
                tcDadosServico servicoOrig = orig.Servico;
                nfsetipos.tcDadosServico servicoDest = dest.Servico;

                //tcValoresDeclaracaoServico
                if (servicoOrig.Valores != null)
                {
                    dest.Servico.Valores = new nfsetipos.tcValoresDeclaracaoServico();
                    tcValoresDeclaracaoServico valoresOrig = servicoOrig.Valores;
                    nfsetipos.tcValoresDeclaracaoServico valoresDest = servicoDest.Valores;

                    valoresDest.ValorServicos = valoresOrig.ValorServicos;
                    valoresDest.ValorDeducoesSpecified = valoresOrig.ValorDeducoesSpecified;
                    valoresDest.ValorDeducoes = valoresOrig.ValorDeducoes;
                    valoresDest.ValorPisSpecified = valoresOrig.ValorPisSpecified;
                    valoresDest.ValorPis = valoresOrig.ValorPis;
                    valoresDest.ValorCofinsSpecified = valoresOrig.ValorCofinsSpecified;
                    valoresDest.ValorCofins = valoresOrig.ValorCofins;
                    valoresDest.ValorInssSpecified = valoresOrig.ValorInssSpecified;
                    valoresDest.ValorInss = valoresOrig.ValorInss;
                    valoresDest.ValorIrSpecified = valoresOrig.ValorIrSpecified;
                    valoresDest.ValorIr = valoresOrig.ValorIr;
                    valoresDest.ValorCsllSpecified = valoresOrig.ValorCsllSpecified;
                    valoresDest.ValorCsll = valoresOrig.ValorCsll;
                    valoresDest.OutrasRetencoesSpecified = valoresOrig.OutrasRetencoesSpecified;
                    valoresDest.OutrasRetencoes = valoresOrig.OutrasRetencoes;
                    valoresDest.ValorIssSpecified = valoresOrig.ValorIssSpecified;
                    valoresDest.ValorIss = valoresOrig.ValorIss;
                    valoresDest.AliquotaSpecified = valoresOrig.AliquotaSpecified;
                    valoresDest.Aliquota = valoresOrig.Aliquota;
                    valoresDest.DescontoIncondicionadoSpecified = valoresOrig.DescontoIncondicionadoSpecified;
                    valoresDest.DescontoIncondicionado = valoresOrig.DescontoIncondicionado;
                    valoresDest.DescontoCondicionadoSpecified = valoresOrig.DescontoCondicionadoSpecified;
                    valoresDest.DescontoCondicionado = valoresOrig.DescontoCondicionado;
                }
                servicoDest.IssRetido = servicoOrig.IssRetido;
                servicoDest.ResponsavelRetencaoSpecified = servicoOrig.ResponsavelRetencaoSpecified;
                servicoDest.ResponsavelRetencao = servicoOrig.ResponsavelRetencao;
                servicoDest.CodigoCnaeSpecified = servicoOrig.CodigoCnaeSpecified;
                servicoDest.CodigoCnae = servicoOrig.CodigoCnae;
                servicoDest.CodigoTributacaoMunicipio = servicoOrig.CodigoTributacaoMunicipio;
                servicoDest.Discriminacao = servicoOrig.Discriminacao;
                servicoDest.CodigoMunicipio = servicoOrig.CodigoMunicipio;
                servicoDest.CodigoPais = servicoOrig.CodigoPais;
                servicoDest.ExigibilidadeISS = servicoOrig.ExigibilidadeISS;
                servicoDest.MunicipioIncidenciaSpecified = servicoOrig.MunicipioIncidenciaSpecified;
                servicoDest.MunicipioIncidencia = servicoOrig.MunicipioIncidencia;
                servicoDest.NumeroProcesso = servicoOrig.NumeroProcesso;
            }

            if (orig.Prestador != null)
            {
                dest.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                dest.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                dest.Prestador.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                dest.Prestador.CpfCnpj.Item = orig.Prestador.CpfCnpj.Item;

                dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;
            }

            if (orig.TomadorServico != null)
            {
                dest.Tomador = new nfsetipos.tcDadosTomador();
                dest.Tomador.IdentificacaoTomador = new nfsetipos.tcIdentificacaoTomador();

                dest.Tomador.IdentificacaoTomador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                // The tomador's document kind is mapped by comparison: Cnpj stays Cnpj, and every
                // other kind becomes Cpf.
                dest.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = orig.TomadorServico.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_el_v204.ItemChoiceType.Cnpj ? nfsetipos.ItemChoiceType.Cnpj : nfsetipos.ItemChoiceType.Cpf;
                dest.Tomador.IdentificacaoTomador.CpfCnpj.Item = orig.TomadorServico.IdentificacaoTomador.CpfCnpj.Item;
                dest.Tomador.IdentificacaoTomador.InscricaoMunicipal = orig.TomadorServico.IdentificacaoTomador.InscricaoMunicipal;

                dest.Tomador.RazaoSocial = orig.TomadorServico.RazaoSocial;
            }

            // Intermediario and ConstrucaoCivil are always left out of the generic result.
            dest.Intermediario = null;

            dest.ConstrucaoCivil = null;


            dest.RegimeEspecialTributacaoSpecified = orig.RegimeEspecialTributacaoSpecified;
            dest.RegimeEspecialTributacao = orig.RegimeEspecialTributacao;
            dest.OptanteSimplesNacional = orig.OptanteSimplesNacional;
            dest.IncentivoFiscal = orig.IncentivoFiscal;
        }

        #endregion

        #region métodos privados

        /// <summary>
        /// Posts the SOAP envelope and returns the raw reply body as text. It sets process-wide
        /// ServicePointManager options, so TLS 1.2 and the disabled Expect: 100-continue handshake
        /// apply to every later HttpWebRequest in the process, not only to this one. HTTP error
        /// statuses make GetResponse throw WebException, and no caller in this class catches it.
        /// </summary>
        private string Transmite(string url, X509Certificate2 certificado, string operacao, string soap)
        {
            Log.WriteLine("ENVELOPE SOAP\r\n" + soap);
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            // The client certificate is attached only for https URLs, checked case-insensitively.
            // A plain http URL is posted without it.
            if (url.ToLower().StartsWith("https"))
            {
                request.ClientCertificates.Add(certificado);
            }

            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // SOAPAction is the operation name appended to the same namespace URI that the
            // envelopes bind to the nfse prefix. Each caller passes the same name it uses for the
            // body element of its envelope.
            string action = "http://nfse.abrasf.org.br/" + operacao;
            request.Headers.Add("SOAPAction", action);
            UTF8Encoding utfenc = new UTF8Encoding();
            // The length is the UTF-8 byte count, not the character count. A character such as ç
            // takes two bytes, so using the string length would cut the body short.
            byte[] bytesToWrite = utfenc.GetBytes(soap);
            request.ContentLength = bytesToWrite.Length;
            Stream writeStream = request.GetRequestStream();
            writeStream.Write(bytesToWrite, 0, bytesToWrite.Length);
            writeStream.Close();

            //executa envio
            WebResponse response = request.GetResponse();
            // StreamReader decodes the body as UTF-8 unless a byte order mark says otherwise; the
            // reply's Content-Type charset is not consulted.
            StreamReader readStream = new StreamReader(response.GetResponseStream());
            string resp = readStream.ReadToEnd();
            readStream.Close();

            return resp;
        }

        #endregion

        #region funções DE-PARA ABRASF
        //Código de Item de Lista baseado na LC 198.// de 30/12/2021.
        //Baseado no ANEXO ÚNICO - LISTA DE SERVIÇOS TRIBUTÁVEIS PELO IMPOSTO SOBRE SERVIÇOS DE QUALQUER NATUREZA.
        //https://www.planalto.gov.br/ccivil_03/leis/lcp/Lcp116.htm
        public tsItemListaServico RetornItemLista(string itemlista)
        {
            //LISTA DE SERVIÇO DA LC198/2021 //Revisado em 17/01/2025.
            if (itemlista.Equals("01.01")) return tsItemListaServico.Item0101;
            else if (itemlista.Equals("01.02")) return tsItemListaServico.Item0102;
            else if (itemlista.Equals("01.03")) return tsItemListaServico.Item0103;
            else if (itemlista.Equals("01.04")) return tsItemListaServico.Item0104;
            else if (itemlista.Equals("01.05")) return tsItemListaServico.Item0105;
            else if (itemlista.Equals("01.06")) return tsItemListaServico.Item0106;
            else if (itemlista.Equals("01.07")) return tsItemListaServico.Item0107;
            else if (itemlista.Equals("01.08")) return tsItemListaServico.Item0108;
            else if (itemlista.Equals("02.01")) return tsItemListaServico.Item0201;
            else if (itemlista.Equals("03.02")) return tsItemListaServico.Item0302;
            else if (itemlista.Equals("03.03")) return tsItemListaServico.Item0303;
            else if (itemlista.Equals("03.04")) return tsItemListaServico.Item0304;
            else if (itemlista.Equals("03.05")) return tsItemListaServico.Item0305;
            else if (itemlista.Equals("04.01")) return tsItemListaServico.Item0401;
            else if (itemlista.Equals("04.02")) return tsItemListaServico.Item0402;
            else if (itemlista.Equals("04.03")) return tsItemListaServico.Item0403;
            else if (itemlista.Equals("04.04")) return tsItemListaServico.Item0404;
            else if (itemlista.Equals("04.05")) return tsItemListaServico.Item0405;
            else if (itemlista.Equals("04.06")) return tsItemListaServico.Item0406;
            else if (itemlista.Equals("04.07")) return tsItemListaServico.Item0407;
            else if (itemlista.Equals("04.08")) return tsItemListaServico.Item0408;
            else if (itemlista.Equals("04.09")) return tsItemListaServico.Item0409;
            else if (itemlista.Equals("04.10")) return tsItemListaServico.Item0410;
            else if (itemlista.Equals("04.11")) return tsItemListaServico.Item0411;
            else if (itemlista.Equals("04.12")) return tsItemListaServico.Item0412;
            else if (itemlista.Equals("04.13")) return tsItemListaServico.Item0413;
            else if (itemlista.Equals("04.14")) return tsItemListaServico.Item0414;
            else if (itemlista.Equals("04.15")) return tsItemListaServico.Item0415;
            else if (itemlista.Equals("04.16")) return tsItemListaServico.Item0416;
            else if (itemlista.Equals("04.17")) return tsItemListaServico.Item0417;
            else if (itemlista.Equals("04.18")) return tsItemListaServico.Item0418;
            else if (itemlista.Equals("04.19")) return tsItemListaServico.Item0419;
            else if (itemlista.Equals("04.20")) return tsItemListaServico.Item0420;
            else if (itemlista.Equals("04.21")) return tsItemListaServico.Item0421;
            else if (itemlista.Equals("04.22")) return tsItemListaServico.Item0422;
            else if (itemlista.Equals("04.23")) return tsItemListaServico.Item0423;
            else if (itemlista.Equals("05.01")) return tsItemListaServico.Item0501;
            else if (itemlista.Equals("05.02")) return tsItemListaServico.Item0502;
            else if (itemlista.Equals("05.03")) return tsItemListaServico.Item0503;
            else if (itemlista.Equals("05.04")) return tsItemListaServico.Item0504;
            else if (itemlista.Equals("05.05")) return tsItemListaServico.Item0505;
            else if (itemlista.Equals("05.06")) return tsItemListaServico.Item0506;
            else if (itemlista.Equals("05.07")) return tsItemListaServico.Item0507;
            else if (itemlista.Equals("05.08")) return tsItemListaServico.Item0508;
            else if (itemlista.Equals("05.09")) return tsItemListaServico.Item0509;
            else if (itemlista.Equals("06.01")) return tsItemListaServico.Item0601;
            else if (itemlista.Equals("06.02")) return tsItemListaServico.Item0602;
            else if (itemlista.Equals("06.03")) return tsItemListaServico.Item0603;
            else if (itemlista.Equals("06.04")) return tsItemListaServico.Item0604;
            else if (itemlista.Equals("06.05")) return tsItemListaServico.Item0605;
            else if (itemlista.Equals("07.01")) return tsItemListaServico.Item0701;
            else if (itemlista.Equals("07.02")) return tsItemListaServico.Item0702;
            else if (itemlista.Equals("07.03")) return tsItemListaServico.Item0703;
            else if (itemlista.Equals("07.04")) return tsItemListaServico.Item0704;
            else if (itemlista.Equals("07.05")) return tsItemListaServico.Item0705;
            else if (itemlista.Equals("07.06")) return tsItemListaServico.Item0706;
            else if (itemlista.Equals("07.07")) return tsItemListaServico.Item0707;
            else if (itemlista.Equals("07.08")) return tsItemListaServico.Item0708;
            else if (itemlista.Equals("07.09")) return tsItemListaServico.Item0709;
            else if (itemlista.Equals("07.10")) return tsItemListaServico.Item0710;
            else if (itemlista.Equals("07.11")) return tsItemListaServico.Item0711;
            else if (itemlista.Equals("07.12")) return tsItemListaServico.Item0712;
            else if (itemlista.Equals("07.13")) return tsItemListaServico.Item0713;
            else if (itemlista.Equals("07.16")) return tsItemListaServico.Item0716;
            else if (itemlista.Equals("07.17")) return tsItemListaServico.Item0717;
            else if (itemlista.Equals("07.18")) return tsItemListaServico.Item0718;
            else if (itemlista.Equals("07.19")) return tsItemListaServico.Item0719;
            else if (itemlista.Equals("07.20")) return tsItemListaServico.Item0720;
            else if (itemlista.Equals("07.21")) return tsItemListaServico.Item0721;
            else if (itemlista.Equals("07.22")) return tsItemListaServico.Item0722;
            else if (itemlista.Equals("08.01")) return tsItemListaServico.Item0801;
            else if (itemlista.Equals("08.02")) return tsItemListaServico.Item0802;
            else if (itemlista.Equals("09.01")) return tsItemListaServico.Item0901;
            else if (itemlista.Equals("09.02")) return tsItemListaServico.Item0902;
            else if (itemlista.Equals("09.03")) return tsItemListaServico.Item0903;
            else if (itemlista.Equals("10.01")) return tsItemListaServico.Item1001;
            else if (itemlista.Equals("10.02")) return tsItemListaServico.Item1002;
            else if (itemlista.Equals("10.03")) return tsItemListaServico.Item1003;
            else if (itemlista.Equals("10.04")) return tsItemListaServico.Item1004;
            else if (itemlista.Equals("10.05")) return tsItemListaServico.Item1005;
            else if (itemlista.Equals("10.06")) return tsItemListaServico.Item1006;
            else if (itemlista.Equals("10.07")) return tsItemListaServico.Item1007;
            else if (itemlista.Equals("10.08")) return tsItemListaServico.Item1008;
            else if (itemlista.Equals("10.09")) return tsItemListaServico.Item1009;
            else if (itemlista.Equals("10.10")) return tsItemListaServico.Item1010;
            else if (itemlista.Equals("11.01")) return tsItemListaServico.Item1101;
            else if (itemlista.Equals("11.02")) return tsItemListaServico.Item1102;
            else if (itemlista.Equals("11.03")) return tsItemListaServico.Item1103;
            else if (itemlista.Equals("11.04")) return tsItemListaServico.Item1104;
            else if (itemlista.Equals("12.01")) return tsItemListaServico.Item1201;
            else if (itemlista.Equals("12.02")) return tsItemListaServico.Item1202;
            else if (itemlista.Equals("12.03")) return tsItemListaServico.Item1203;
            else if (itemlista.Equals("12.04")) return tsItemListaServico.Item1204;
            else if (itemlista.Equals("12.05")) return tsItemListaServico.Item1205;
            else if (itemlista.Equals("12.06")) return tsItemListaServico.Item1206;
            else if (itemlista.Equals("12.07")) return tsItemListaServico.Item1207;
            else if (itemlista.Equals("12.08")) return tsItemListaServico.Item1208;
            else if (itemlista.Equals("12.09")) return tsItemListaServico.Item1209;
            else if (itemlista.Equals("12.10")) return tsItemListaServico.Item1210;
            else if (itemlista.Equals("12.11")) return tsItemListaServico.Item1211;
            else if (itemlista.Equals("12.12")) return tsItemListaServico.Item1212;
            else if (itemlista.Equals("12.13")) return tsItemListaServico.Item1213;
            else if (itemlista.Equals("12.14")) return tsItemListaServico.Item1214;
            else if (itemlista.Equals("12.15")) return tsItemListaServico.Item1215;
            else if (itemlista.Equals("12.16")) return tsItemListaServico.Item1216;
            else if (itemlista.Equals("12.17")) return tsItemListaServico.Item1217;
            else if (itemlista.Equals("13.02")) return tsItemListaServico.Item1302;
            else if (itemlista.Equals("13.03")) return tsItemListaServico.Item1303;
            else if (itemlista.Equals("13.04")) return tsItemListaServico.Item1304;
            else if (itemlista.Equals("13.05")) return tsItemListaServico.Item1305;
            else if (itemlista.Equals("14.01")) return tsItemListaServico.Item1401;
            else if (itemlista.Equals("14.02")) return tsItemListaServico.Item1402;
            else if (itemlista.Equals("14.03")) return tsItemListaServico.Item1403;
            else if (itemlista.Equals("14.04")) return tsItemListaServico.Item1404;
            else if (itemlista.Equals("14.05")) return tsItemListaServico.Item1405;
            else if (itemlista.Equals("14.06")) return tsItemListaServico.Item1406;
            else if (itemlista.Equals("14.07")) return tsItemListaServico.Item1407;
            else if (itemlista.Equals("14.08")) return tsItemListaServico.Item1408;
            else if (itemlista.Equals("14.09")) return tsItemListaServico.Item1409;
            else if (itemlista.Equals("14.10")) return tsItemListaServico.Item1410;
            else if (itemlista.Equals("14.11")) return tsItemListaServico.Item1411;
            else if (itemlista.Equals("14.12")) return tsItemListaServico.Item1412;
            else if (itemlista.Equals("14.13")) return tsItemListaServico.Item1413;
            else if (itemlista.Equals("15.01")) return tsItemListaServico.Item1501;
            else if (itemlista.Equals("15.02")) return tsItemListaServico.Item1502;
            else if (itemlista.Equals("15.03")) return tsItemListaServico.Item1503;
            else if (itemlista.Equals("15.04")) return tsItemListaServico.Item1504;
            else if (itemlista.Equals("15.05")) return tsItemListaServico.Item1505;
            else if (itemlista.Equals("15.06")) return tsItemListaServico.Item1506;
            else if (itemlista.Equals("15.07")) return tsItemListaServico.Item1507;
            else if (itemlista.Equals("15.08")) return tsItemListaServico.Item1508;
            else if (itemlista.Equals("15.09")) return tsItemListaServico.Item1509;
            else if (itemlista.Equals("15.10")) return tsItemListaServico.Item1510;
            else if (itemlista.Equals("15.11")) return tsItemListaServico.Item1511;
            else if (itemlista.Equals("15.12")) return tsItemListaServico.Item1512;
            else if (itemlista.Equals("15.13")) return tsItemListaServico.Item1513;
            else if (itemlista.Equals("15.14")) return tsItemListaServico.Item1514;
            else if (itemlista.Equals("15.15")) return tsItemListaServico.Item1515;
            else if (itemlista.Equals("15.16")) return tsItemListaServico.Item1516;
            else if (itemlista.Equals("15.17")) return tsItemListaServico.Item1517;
            else if (itemlista.Equals("15.18")) return tsItemListaServico.Item1518;
            else if (itemlista.Equals("16.01")) return tsItemListaServico.Item1601;
            else if (itemlista.Equals("17.01")) return tsItemListaServico.Item1701;
            else if (itemlista.Equals("17.02")) return tsItemListaServico.Item1702;
            else if (itemlista.Equals("17.03")) return tsItemListaServico.Item1703;
            else if (itemlista.Equals("17.04")) return tsItemListaServico.Item1704;
            else if (itemlista.Equals("17.05")) return tsItemListaServico.Item1705;
            else if (itemlista.Equals("17.06")) return tsItemListaServico.Item1706;
            else if (itemlista.Equals("17.08")) return tsItemListaServico.Item1708;
            else if (itemlista.Equals("17.09")) return tsItemListaServico.Item1709;
            else if (itemlista.Equals("17.10")) return tsItemListaServico.Item1710;
            else if (itemlista.Equals("17.11")) return tsItemListaServico.Item1711;
            else if (itemlista.Equals("17.12")) return tsItemListaServico.Item1712;
            else if (itemlista.Equals("17.13")) return tsItemListaServico.Item1713;
            else if (itemlista.Equals("17.14")) return tsItemListaServico.Item1714;
            else if (itemlista.Equals("17.15")) return tsItemListaServico.Item1715;
            else if (itemlista.Equals("17.16")) return tsItemListaServico.Item1716;
            else if (itemlista.Equals("17.17")) return tsItemListaServico.Item1717;
            else if (itemlista.Equals("17.18")) return tsItemListaServico.Item1718;
            else if (itemlista.Equals("17.19")) return tsItemListaServico.Item1719;
            else if (itemlista.Equals("17.20")) return tsItemListaServico.Item1720;
            else if (itemlista.Equals("17.21")) return tsItemListaServico.Item1721;
            else if (itemlista.Equals("17.22")) return tsItemListaServico.Item1722;
            else if (itemlista.Equals("17.23")) return tsItemListaServico.Item1723;
            else if (itemlista.Equals("17.24")) return tsItemListaServico.Item1724;
            else if (itemlista.Equals("18.01")) return tsItemListaServico.Item1801;
            else if (itemlista.Equals("19.01")) return tsItemListaServico.Item1901;
            else if (itemlista.Equals("20.01")) return tsItemListaServico.Item2001;
            else if (itemlista.Equals("20.02")) return tsItemListaServico.Item2002;
            else if (itemlista.Equals("20.03")) return tsItemListaServico.Item2003;
            else if (itemlista.Equals("21.01")) return tsItemListaServico.Item2101;
            else if (itemlista.Equals("22.01")) return tsItemListaServico.Item2201;
            else if (itemlista.Equals("23.01")) return tsItemListaServico.Item2301;
            else if (itemlista.Equals("24.01")) return tsItemListaServico.Item2401;
            else if (itemlista.Equals("25.01")) return tsItemListaServico.Item2501;
            else if (itemlista.Equals("25.02")) return tsItemListaServico.Item2502;
            else if (itemlista.Equals("25.03")) return tsItemListaServico.Item2503;
            else if (itemlista.Equals("25.04")) return tsItemListaServico.Item2504;
            else if (itemlista.Equals("26.01")) return tsItemListaServico.Item2601;
            else if (itemlista.Equals("27.01")) return tsItemListaServico.Item2701;
            else if (itemlista.Equals("28.01")) return tsItemListaServico.Item2801;
            else if (itemlista.Equals("29.01")) return tsItemListaServico.Item2901;
            else if (itemlista.Equals("30.01")) return tsItemListaServico.Item3001;
            else if (itemlista.Equals("31.01")) return tsItemListaServico.Item3101;
            else if (itemlista.Equals("32.01")) return tsItemListaServico.Item3201;
            else if (itemlista.Equals("33.01")) return tsItemListaServico.Item3301;
            else if (itemlista.Equals("34.01")) return tsItemListaServico.Item3401;
            else if (itemlista.Equals("35.01")) return tsItemListaServico.Item3501;
            else if (itemlista.Equals("36.01")) return tsItemListaServico.Item3601;
            else if (itemlista.Equals("37.01")) return tsItemListaServico.Item3701;
            else if (itemlista.Equals("38.01")) return tsItemListaServico.Item3801;
            else if (itemlista.Equals("39.01")) return tsItemListaServico.Item3901;
            else if (itemlista.Equals("40.01")) return tsItemListaServico.Item4001;
            else return tsItemListaServico.Item0101;
        }


        /// <summary>
        /// Maps a two-letter state code to tsUf, ignoring case, so sp gives SP. Any code not
        /// listed, including empty text, falls back to DF. The only caller here branches on EX
        /// before reaching this method.
        /// </summary>
        public tsUf SelecionaUF(string estado)
        {
            if (estado.ToUpper().Equals("AC")) return tsUf.AC;
            else if (estado.ToUpper().Equals("AL")) return tsUf.AL;
            else if (estado.ToUpper().Equals("AM")) return tsUf.AM;
            else if (estado.ToUpper().Equals("AP")) return tsUf.AP;
            else if (estado.ToUpper().Equals("BA")) return tsUf.BA;
            else if (estado.ToUpper().Equals("CE")) return tsUf.CE;
            else if (estado.ToUpper().Equals("DF")) return tsUf.DF;
            else if (estado.ToUpper().Equals("ES")) return tsUf.ES;
            else if (estado.ToUpper().Equals("GO")) return tsUf.GO;
            else if (estado.ToUpper().Equals("MA")) return tsUf.MA;
            else if (estado.ToUpper().Equals("MG")) return tsUf.MG;
            else if (estado.ToUpper().Equals("MS")) return tsUf.MS;
            else if (estado.ToUpper().Equals("MT")) return tsUf.MT;
            else if (estado.ToUpper().Equals("PA")) return tsUf.PA;
            else if (estado.ToUpper().Equals("PB")) return tsUf.PB;
            else if (estado.ToUpper().Equals("PE")) return tsUf.PE;
            else if (estado.ToUpper().Equals("PI")) return tsUf.PI;
            else if (estado.ToUpper().Equals("PR")) return tsUf.PR;
            else if (estado.ToUpper().Equals("RJ")) return tsUf.RJ;
            else if (estado.ToUpper().Equals("RN")) return tsUf.RN;
            else if (estado.ToUpper().Equals("RO")) return tsUf.RO;
            else if (estado.ToUpper().Equals("RR")) return tsUf.RR;
            else if (estado.ToUpper().Equals("RS")) return tsUf.RS;
            else if (estado.ToUpper().Equals("SC")) return tsUf.SC;
            else if (estado.ToUpper().Equals("SE")) return tsUf.SE;
            else if (estado.ToUpper().Equals("SP")) return tsUf.SP;
            else if (estado.ToUpper().Equals("TO")) return tsUf.TO;
            else return tsUf.DF;
        }

        /// <summary>
        /// Numbers longer than nine characters lose their first four; shorter ones pass unchanged.
        /// Example: 1234567890 becomes 567890, while 123456789 stays as it is.
        /// </summary>
        private string FormataNumero(string psnumero)  //NOVO 26/08/2020
        {
            if (psnumero.Length > 9)
            {
                return psnumero.Substring(4);
            }
            else
            {
                return psnumero;
            }
        }

        private string IncluiMascaraCpfCnpj(string cpfcnpj)
        {
            // Trims the value, drops the first character of a 15-character value, then formats 14
            // digits as a CNPJ and 11 as a CPF. Example: 11222333000144 becomes
            // 11.222.333/0001-44, and 12345678901 becomes 123.456.789-01. Other lengths come back
            // trimmed but unformatted.
            cpfcnpj = cpfcnpj.Trim();
            if (cpfcnpj.Length == 15)
            {
                cpfcnpj = cpfcnpj.Substring(1);
            }
            if (cpfcnpj.Length == 14)
            {
                cpfcnpj = cpfcnpj.Substring(0, 2) + "." + cpfcnpj.Substring(2, 3) + "." + cpfcnpj.Substring(5, 3) + "/" + cpfcnpj.Substring(8, 4) + "-" + cpfcnpj.Substring(12, 2);
            }
            else
            {
                if (cpfcnpj.Length == 11)
                {
                    cpfcnpj = cpfcnpj.Substring(0, 3) + "." + cpfcnpj.Substring(3, 3) + "." + cpfcnpj.Substring(6, 3) + "-" + cpfcnpj.Substring(9, 2);
                }
            }

            return cpfcnpj;
        }

        private string MontaCompNfse(string respPrefeitura, string cnpj, string formataDataEmissaoReposta = null)
        {
            // Re-parses the unwrapped reply and builds one CompNfse from the first matches
            // anywhere in it. Serie and Tipo are fixed at 1, and the RPS number is the third
            // Numero in document order. Missing CodigoVerificacao, DataEmissao, Status or
            // OptanteSimplesNacional nodes yield null and throw to the caller.
            XmlDocument xmlResp = new XmlDocument();
            xmlResp.LoadXml(respPrefeitura);
            string numNfse = "";
            XmlNodeList lstNumero = xmlResp.GetElementsByTagName("Numero", "*");
            if (lstNumero != null && lstNumero.Count > 0)
            {
                // When the number-format parameter for this CPF/CNPJ is loaded, the first Numero
                // is used as received; otherwise it goes through retornaNumeroNfse.
                bool parametroCarregado = Funcoes.FunGenericas.CarregaParamNumeroNotaPrefeitura(cnpj);
                if (!parametroCarregado)
                {
                    numNfse = Funcoes.FunGenericas.retornaNumeroNfse(lstNumero[0].InnerText);
                }
                else
                    numNfse = lstNumero[0].InnerText;
            }
            XmlNodeList ltrCodigoVer = xmlResp.GetElementsByTagName("CodigoVerificacao", "*");
            XmlNodeList ltrDataHora = xmlResp.GetElementsByTagName("DataEmissao", "*");
            // Same query as lstNumero, so listRps[2] is simply the third Numero element in the
            // reply.
            XmlNodeList listRps = xmlResp.GetElementsByTagName("Numero", "*");
            XmlNodeList lstSimplesNacional = xmlResp.GetElementsByTagName("OptanteSimplesNacional", "*");
            XmlNodeList lstIncentivoFiscal = xmlResp.GetElementsByTagName("IncentivoFiscal", "*");
            XmlNodeList tagstatus = xmlResp.GetElementsByTagName("Status", "*");

            //если формат там дата и время        
            if (("sim".Equals(formataDataEmissaoReposta, StringComparison.OrdinalIgnoreCase)) && (ltrDataHora.Count > 0))
                ltrDataHora[0].InnerText = ltrDataHora[0].InnerText + "T00:00:00";

            // The date suffix is written into the node itself, so all three uses below read
            // DT00:00:00 when the setting is sim. A null setting compares as not equal and leaves
            // the date as received.
            return "<CompNfse><Nfse><InfNfse><Numero>" + numNfse + "</Numero>" +
             "<CodigoVerificacao>" + ltrCodigoVer[0].InnerText + "</CodigoVerificacao>" +
             "<DataEmissao>" + ltrDataHora[0].InnerText + "</DataEmissao>" +
             "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico>" +
             "<Rps><IdentificacaoRps><Numero>" + listRps[2].InnerText + "</Numero><Serie>1</Serie><Tipo>1</Tipo></IdentificacaoRps>" +
             "<DataEmissao>" + ltrDataHora[0].InnerText + "</DataEmissao> <Status>" + tagstatus[0].InnerText + "</Status></Rps>" +
             "<Competencia>" + ltrDataHora[0].InnerText + "</Competencia><OptanteSimplesNacional>" + lstSimplesNacional[0].InnerText + "</OptanteSimplesNacional></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";
        }
        public string CompletaInscricaoMunicipal(string inscricaoMunicipal)
        {
            // Left-pads with zeros to seven characters, so 1234 becomes 0001234, while seven or
            // more characters come back unchanged. Null or empty input throws ArgumentException,
            // which the converters that call this do not catch.
            if (String.IsNullOrEmpty(inscricaoMunicipal))
                throw new ArgumentException("Erro ao completer Inscrição municipal");

            if (inscricaoMunicipal.Length >= 7)
                return inscricaoMunicipal;
            else
                return inscricaoMunicipal.PadLeft(7, '0');
        }

        #endregion
    }
}
