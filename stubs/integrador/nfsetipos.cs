// Stand-in for the host integrator's library (nfsetipos): the host's own ABRASF 2.0x-style layout, with only the
// types and members that plugin_el_v204 reads and writes, ready for XmlSerializer. The host reads its input files into
// the Beltaro*Envio types; the enums that the plug-in casts to nfse_el_v204 enums keep their member order.
using System;
using System.Xml.Serialization;

namespace nfsetipos
{
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class BeltaroEnviarLoteRpsEnvio
    {
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        [XmlElement("ComplementoRps")]
        public ComplementoRps[] ComplementoRps;
        [XmlElement("ComplementoServicos")]
        public ComplementoServicos[] ComplementoServicos;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ComplementoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
        public string InscricaoEstadualTomador;
        public string Observacao;
        public string OutrasDespesas;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ComplementoServicos
    {
        public tcDadosServico Servico;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcLoteRps
    {
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int QuantidadeRps;
        [XmlArrayItem("Rps", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcCpfCnpj
    {
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        Cpf,
        Cnpj,
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        [XmlElement(DataType = "date")]
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        public tcDadosIntermediario Intermediario;
        public tcDadosConstrucaoCivil ConstrucaoCivil;
        public sbyte RegimeEspecialTributacao;
        [XmlIgnore]
        public bool RegimeEspecialTributacaoSpecified;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        [XmlElement(DataType = "date")]
        public DateTime DataEmissao;
        public sbyte Status;
        public tcIdentificacaoRps RpsSubstituido;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public sbyte ResponsavelRetencao;
        [XmlIgnore]
        public bool ResponsavelRetencaoSpecified;
        public string ItemListaServico;
        public int CodigoCnae;
        [XmlIgnore]
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        public int CodigoMunicipio;
        public string CodigoPais;
        public sbyte ExigibilidadeISS;
        public int MunicipioIncidencia;
        [XmlIgnore]
        public bool MunicipioIncidenciaSpecified;
        public string NumeroProcesso;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        [XmlIgnore]
        public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        [XmlIgnore]
        public bool ValorPisSpecified;
        public decimal ValorCofins;
        [XmlIgnore]
        public bool ValorCofinsSpecified;
        public decimal ValorInss;
        [XmlIgnore]
        public bool ValorInssSpecified;
        public decimal ValorIr;
        [XmlIgnore]
        public bool ValorIrSpecified;
        public decimal ValorCsll;
        [XmlIgnore]
        public bool ValorCsllSpecified;
        public decimal OutrasRetencoes;
        [XmlIgnore]
        public bool OutrasRetencoesSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal DescontoIncondicionado;
        [XmlIgnore]
        public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore]
        public bool DescontoCondicionadoSpecified;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        public string Uf;
        public string CodigoPais;
        public string Cep;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcDadosIntermediario
    {
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcDadosConstrucaoCivil
    {
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class EnviarLoteRpsResposta
    {
        [XmlElement("NumeroLote", typeof(string))]
        [XmlElement("DataRecebimento", typeof(DateTime))]
        [XmlElement("Protocolo", typeof(string))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;
        [XmlIgnore]
        public ItemsChoiceType3[] ItemsElementName;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum ItemsChoiceType3
    {
        NumeroLote,
        DataRecebimento,
        Protocolo,
        ListaMensagemRetorno,
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ListaMensagemRetorno
    {
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcMensagemRetorno
    {
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ListaMensagemRetornoLote
    {
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetornoLote[] MensagemRetorno;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcMensagemRetornoLote
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string Codigo;
        public string Mensagem;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class BeltaroConsultarLoteRpsEnvio
    {
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ConsultarLoteRpsResposta
    {
        public sbyte Situacao;
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("ListaMensagemRetornoLote", typeof(ListaMensagemRetornoLote))]
        [XmlElement("ListaNfse", typeof(ConsultarLoteRpsRespostaListaNfse))]
        public object Item;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarLoteRpsRespostaListaNfse
    {
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcCompNfse
    {
        public tcNfse Nfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcNfse
    {
        public tcInfNfse InfNfse;
        [XmlAttribute]
        public string versao;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfNfse
    {
        public string Numero;
        public string CodigoVerificacao;
        public DateTime DataEmissao;
        public string NfseSubstituida;
        public string OutrasInformacoes;
        public tcValoresNfse ValoresNfse;
        public decimal ValorCredito;
        [XmlIgnore]
        public bool ValorCreditoSpecified;
        public tcEndereco EnderecoPrestadorServico;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcValoresNfse
    {
        public decimal BaseCalculo;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal ValorLiquidoNfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoOrgaoGerador
    {
        public int CodigoMunicipio;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class BeltaroConsultarNfseRpsEnvio
    {
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ConsultarNfseRpsResposta
    {
        [XmlElement("CompNfse", typeof(tcCompNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class BeltaroConsultarNfseEnvio
    {
        public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
        public string Pagina;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseFaixaEnvioFaixa
    {
        public string NumeroNfseInicial;
        public string NumeroNfseFinal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ConsultarNfseFaixaResposta
    {
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("ListaNfse", typeof(ConsultarNfseFaixaRespostaListaNfse))]
        public object Item;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseFaixaRespostaListaNfse
    {
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class BeltaroCancelarNfseEnvio
    {
        public CancelarNfseEnvio CancelarNfseEnvio;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
        public sbyte CodigoCancelamento;
        [XmlIgnore]
        public bool CodigoCancelamentoSpecified;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class CancelarNfseResposta
    {
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("RetCancelamento", typeof(RetCancelamento))]
        public object Item;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class RetCancelamento
    {
        [XmlElement("NfseCancelamento")]
        public tcCancelamentoNfse[] NfseCancelamento;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcCancelamentoNfse
    {
        public tcConfirmacaoCancelamento Confirmacao;
        [XmlAttribute]
        public string versao;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcConfirmacaoCancelamento
    {
        public tcPedidoCancelamento Pedido;
        public DateTime DataHora;
    }
}
