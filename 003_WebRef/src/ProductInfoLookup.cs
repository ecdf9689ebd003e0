/*
 * Looks up a product's tax and pharmacy data through the SOAP client wsProdutos and hands each
 * returned field back as a string. ChamaWS builds a client whose URL comes from the settings class
 * and makes one blocking retornarInformacoesProdutoV2 call. It then copies the Produto fields in
 * order into the ref parameters. The return value carries the outcome: a single space on success,
 * otherwise an exception message.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace WebRef
{
    /// <summary>
    /// Holds no state; each call creates its own client.
    /// </summary>
    public class ProductInfoLookup
    {
        /// <summary>
        /// Inputs go to the service unchanged, with login sent as its usuario parameter. Test the
        /// result against " ": on failure the ref outputs may be only partly written.
        /// </summary>
        public static String ChamaWS(String idSegmento, String login, String senha, string ean, string ncm, string nome,
            string uf, ref string r_idSegmento, ref string r_ean, ref string r_ncm, ref string r_nome, ref string r_uf,
            ref string r_nome_tipi, ref string r_unidade, ref string r_ex, ref string r_cest, ref string r_cst_icms,
            ref string r_cst_icms_descr, ref string r_csosn_icms, ref string r_csosn_icms_descr,
            ref string r_base_icms_varejo, ref string r_aliquota_icms_varejo, ref string r_perc_mva_rs,
            ref string r_perc_mva_4, ref string r_perc_mva_7, ref string r_perc_mva_outros, ref string r_base_icms,
            ref string r_aliquota_icms, ref string r_base_legal_icms, ref string r_cst_pis, ref string r_cst_pis_descr,
            ref string r_tipo_credito, ref string r_cst_cofins, ref string r_cst_cofins_descr,
            ref string r_base_pis_cofins, ref string r_aliquota_pis_real, ref string r_aliquota_pis_presumido,
            ref string r_aliquota_cofins_real, ref string r_aliquota_cofins_presumido, ref string r_aliquota_icms_ecf,
            ref string r_base_legal_pis_cofins, ref string r_natureza_operacao, ref string r_far_registro,
            ref string r_far_ggrem, ref string r_far_fabricante, ref string r_far_composicao, ref string r_far_substancia,
            ref string r_far_pmf, ref string r_far_pmf_icms0, ref string r_far_pmc, ref string r_far_pmc_icms0,
            ref string r_far_tipo, ref string r_far_lista)
        {
            try
            {
                // A new client per call, so its Url is read from Settings.Default on every lookup.
                WebRef.br.com.brasiltributario.www.wsProdutos WS = new br.com.brasiltributario.www.wsProdutos();
                // Network errors, SOAP faults and deserialization errors all surface here and go
                // to the catch.
                WebRef.br.com.brasiltributario.www.Produto Retorno =
                    WS.retornarInformacoesProdutoV2(idSegmento, login, senha, ean, ncm, nome, uf);

                // If the service returns no Produto, this first dereference throws and every ref
                // output keeps the caller's value.
                r_idSegmento = Retorno.idSegmento.ToString();
                // A string field missing from the response stays null and its ToString throws.
                // Outputs above that line then hold new values, while those below keep the
                // caller's.
                r_ean = Retorno.ean.ToString();
                r_ncm = Retorno.ncm.ToString();
                r_nome = Retorno.nome.ToString();
                r_uf = Retorno.uf.ToString();
                r_nome_tipi = Retorno.nome_tipi.ToString();
                r_unidade = Retorno.unidade.ToString();
                // r_ex comes from TipiExceptionCode, which the serializer maps to the response
                // element named ex.
                r_ex = Retorno.TipiExceptionCode.ToString();
                r_cest = Retorno.cest.ToString();
                r_cst_icms = Retorno.cst_icms.ToString();
                r_cst_icms_descr = Retorno.cst_icms_descr.ToString();
                r_csosn_icms = Retorno.csosn_icms.ToString();
                r_csosn_icms_descr = Retorno.csosn_icms_descr.ToString();
                // Decimals format with the current culture, so 12.5 becomes "12,5" under a
                // comma-decimal culture; parse them back with the same culture.
                r_base_icms_varejo = Retorno.base_icms_varejo.ToString();
                r_aliquota_icms_varejo = Retorno.aliquota_icms_varejo.ToString();
                r_perc_mva_rs = Retorno.perc_mva_rs.ToString();
                r_perc_mva_4 = Retorno.perc_mva_4.ToString();
                r_perc_mva_7 = Retorno.perc_mva_7.ToString();
                r_perc_mva_outros = Retorno.perc_mva_outros.ToString();
                r_base_icms = Retorno.base_icms.ToString();
                r_aliquota_icms = Retorno.aliquota_icms.ToString();
                r_base_legal_icms = Retorno.base_legal_icms.ToString();
                r_cst_pis = Retorno.cst_pis.ToString();
                r_cst_pis_descr = Retorno.cst_pis_descr.ToString();
                r_tipo_credito = Retorno.tipo_credito.ToString();
                r_cst_cofins = Retorno.cst_cofins.ToString();
                r_cst_cofins_descr = Retorno.cst_cofins_descr.ToString();
                r_base_pis_cofins = Retorno.base_pis_cofins.ToString();
                r_aliquota_pis_real = Retorno.aliquota_pis_real.ToString();
                r_aliquota_pis_presumido = Retorno.aliquota_pis_presumido.ToString();
                r_aliquota_cofins_real = Retorno.aliquota_cofins_real.ToString();
                r_aliquota_cofins_presumido = Retorno.aliquota_cofins_presumido.ToString();
                r_aliquota_icms_ecf = Retorno.aliquota_icms_ecf.ToString();
                r_base_legal_pis_cofins = Retorno.base_legal_pis_cofins.ToString();
                r_natureza_operacao = Retorno.natureza_operacao.ToString();
                r_far_registro = Retorno.far_registro.ToString();
                r_far_ggrem = Retorno.far_ggrem.ToString();
                r_far_fabricante = Retorno.far_fabricante.ToString();
                r_far_composicao = Retorno.far_composicao.ToString();
                r_far_substancia = Retorno.far_substancia.ToString();
                r_far_pmf = Retorno.far_pmf.ToString();
                r_far_pmf_icms0 = Retorno.far_pmf_icms0.ToString();
                // far_pmc is a decimal, unlike far_pmf and far_pmc_icms0, so only it gets culture
                // formatting.
                r_far_pmc = Retorno.far_pmc.ToString();
                r_far_pmc_icms0 = Retorno.far_pmc_icms0.ToString();
                r_far_tipo = Retorno.far_tipo.ToString();
                r_far_lista = Retorno.far_lista.ToString();
                // The single space marks success; any other value is an error message.
                return " ";
            }
            catch (Exception ex)
            {
                // Every exception, including one from a ToString above, becomes its message text,
                // so its type and stack trace are lost.
                return ex.Message;
            }
        }
    }
}
