/*
 * Passes the seven command-line words to ProductInfoLookup.ChamaWS, along with 46 empty string
 * slots that it fills by ref. It then prints the returned text and each filled slot under its
 * label, and exits with 0 only when the return value is a single space.
 */
using System;

namespace WebRef.Example
{
    /// <summary>
    /// Looks up one product with ProductInfoLookup.ChamaWS and prints its return value and every
    /// field it filled. The service address comes from the application setting in App.config.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 7)
            {
                Console.WriteLine("usage: WebRef.Example.exe idSegmento login senha ean ncm nome uf");
                return 1;
            }
            // Label i names the slot passed as ref f[i], so this list and the ref arguments below
            // must stay in the same order and count, 46 entries.
            string[] names = "idSegmento ean ncm nome uf nome_tipi unidade ex cest cst_icms cst_icms_descr csosn_icms csosn_icms_descr base_icms_varejo aliquota_icms_varejo perc_mva_rs perc_mva_4 perc_mva_7 perc_mva_outros base_icms aliquota_icms base_legal_icms cst_pis cst_pis_descr tipo_credito cst_cofins cst_cofins_descr base_pis_cofins aliquota_pis_real aliquota_pis_presumido aliquota_cofins_real aliquota_cofins_presumido aliquota_icms_ecf base_legal_pis_cofins natureza_operacao far_registro far_ggrem far_fabricante far_composicao far_substancia far_pmf far_pmf_icms0 far_pmc far_pmc_icms0 far_tipo far_lista".Split(' ');
            string[] f = new string[names.Length];
            // Every slot starts null, so a field the call leaves unset is skipped when printing.
            string result = ProductInfoLookup.ChamaWS(args[0], args[1], args[2], args[3], args[4], args[5], args[6],
                ref f[0], ref f[1], ref f[2], ref f[3], ref f[4], ref f[5], ref f[6], ref f[7], ref f[8],
                ref f[9], ref f[10], ref f[11], ref f[12], ref f[13], ref f[14], ref f[15], ref f[16],
                ref f[17], ref f[18], ref f[19], ref f[20], ref f[21], ref f[22], ref f[23], ref f[24],
                ref f[25], ref f[26], ref f[27], ref f[28], ref f[29], ref f[30], ref f[31], ref f[32],
                ref f[33], ref f[34], ref f[35], ref f[36], ref f[37], ref f[38], ref f[39], ref f[40],
                ref f[41], ref f[42], ref f[43], ref f[44], ref f[45]);
            Console.WriteLine("ChamaWS: [" + result + "]");
            for (int i = 0; i < names.Length; i++)
                if (!string.IsNullOrEmpty(f[i])) Console.WriteLine(names[i] + " = " + f[i]);
            // Only a return value of exactly one space counts as success; any other text,
            // including empty, exits with 2.
            return result == " " ? 0 : 2;
        }
    }
}
