// Stand-in for the host integrator's library (Funcoes): the configurator settings and helpers that
// plugin_el_v204 calls.
using System;
using System.IO;

namespace Funcoes
{
    public static class FunGenericas
    {
        /// <summary>
        /// The configurator's setting for that CPF/CNPJ, from complementos.txt in the current directory, one
        /// "CNPJ;chave;valor" a line; "" when the file or the line is missing.
        /// </summary>
        public static string BuscaComplementosConfigurador(string cnpj, string chave)
        {
            if (!File.Exists("complementos.txt"))
                return "";
            foreach (string linha in File.ReadAllLines("complementos.txt"))
            {
                string[] campos = linha.Split(new char[] { ';' }, 3);
                if (campos.Length == 3 && campos[0].Trim() == cnpj && campos[1].Trim() == chave)
                    return campos[2];
            }
            return "";
        }

        public static bool CarregaParamNumeroNotaPrefeitura(string cnpj)
        {
            return BuscaComplementosConfigurador(cnpj, "numeroNotaPrefeitura").Trim().Equals("sim", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The city's NFS-e number without its leading zeros.
        /// </summary>
        public static string retornaNumeroNfse(string numero)
        {
            return numero.TrimStart('0');
        }

        /// <summary>
        /// The field named campo of the ComplementoRps entry of that RPS; "" when there is none.
        /// </summary>
        public static string BuscaCampoComplementoRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string campo, string numero, string serie, sbyte tipo)
        {
            if (envio.ComplementoRps == null)
                return "";
            foreach (nfsetipos.ComplementoRps complemento in envio.ComplementoRps)
            {
                if (complemento.Numero == numero && complemento.Serie == serie && complemento.Tipo == tipo)
                    return (string)typeof(nfsetipos.ComplementoRps).GetField(campo).GetValue(complemento) ?? "";
            }
            return "";
        }
    }
}
