/*
 * Tests product lookups against a local product server that listens on the port of the service
 * address in App.config. ProdutosFixture starts that server once for the test class and disposes
 * it afterwards. The ChamaWS tests go through Lookup, which runs this assembly's Main in a fresh
 * application domain. Culture and the 46-entry field array go in as domain data, and the result
 * string and the updated array come back out. The V3 and V2 tests call the wsProdutos proxy
 * directly at the same address.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Threading;
using ProdutosStub;
using WebRef;
using WebRef.br.com.brasiltributario.www;
using Xunit;

namespace WebRef.Tests
{
    /// <summary>Starts the product service stand-in at the address that App.config's setting names.</summary>
    public class ProdutosFixture : IDisposable
    {
        /// <summary>
        /// Static, so the setting is read once per application domain. It is the text of the
        /// setting's XML value, the same address the generated client is configured with.
        /// </summary>
        public static readonly string Url = ((ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/WebRef.Properties.Settings"))
            .Settings.Get("WebRef_br_com_brasiltributario_www_wsProdutos").Value.ValueXml.InnerText;
        /// <summary>
        /// Only the port is taken from the address; host and path play no part in starting the
        /// server.
        /// </summary>
        private readonly ProdutosServer server = new ProdutosServer(new Uri(Url).Port);

        public ProdutosFixture()
        {
            server.Start();
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }

    public class ProductLookupTests : IClassFixture<ProdutosFixture>
    {
        /// <summary>
        /// The 46 entries match the 46 ref parameters of ChamaWS in Main. Each Lookup replaces this
        /// array with the one the child domain hands back.
        /// </summary>
        private string[] f = new string[46];
        private string result;

        /// <summary>
        /// Runs ChamaWS as a program does: in an application domain whose entry assembly is this exe,
        /// so the client reads its address from this exe's config file.
        /// </summary>
        private void Lookup(string culture, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(typeof(ProductLookupTests).Assembly.Location));
            // Setting ConfigurationFile to this exe's config lets code in the new domain read the
            // same applicationSettings as the test host.
            AppDomain domain = AppDomain.CreateDomain("ChamaWS", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(exe), ConfigurationFile = exe + ".config" });
            try
            {
                domain.SetData("culture", culture);
                // Data crosses the domain boundary as a copy, so ChamaWS's writes reach the test
                // only through the read-back after ExecuteAssembly.
                domain.SetData("fields", f);
                domain.ExecuteAssembly(exe, args);
                result = (string)domain.GetData("result");
                f = (string[])domain.GetData("fields");
            }
            finally
            {
                // Unloading in finally discards the domain even when Main throws.
                AppDomain.Unload(domain);
            }
        }

        public static void Main(string[] args)
        {
            AppDomain domain = AppDomain.CurrentDomain;
            // The tests pass pt-BR and expect comma decimals such as "17,5".
            Thread.CurrentThread.CurrentCulture = new CultureInfo((string)domain.GetData("culture"));
            string[] f = (string[])domain.GetData("fields");
            // ChamaWS takes the first seven arguments in order; fewer than seven throws
            // IndexOutOfRangeException.
            domain.SetData("result", ProductInfoLookup.ChamaWS(args[0], args[1], args[2], args[3], args[4], args[5], args[6],
                ref f[0], ref f[1], ref f[2], ref f[3], ref f[4], ref f[5], ref f[6], ref f[7], ref f[8], ref f[9], ref f[10], ref f[11],
                ref f[12], ref f[13], ref f[14], ref f[15], ref f[16], ref f[17], ref f[18], ref f[19], ref f[20], ref f[21], ref f[22],
                ref f[23], ref f[24], ref f[25], ref f[26], ref f[27], ref f[28], ref f[29], ref f[30], ref f[31], ref f[32], ref f[33],
                ref f[34], ref f[35], ref f[36], ref f[37], ref f[38], ref f[39], ref f[40], ref f[41], ref f[42], ref f[43], ref f[44], ref f[45]));
            // The refs wrote into this domain's copy, so it is stored again for the caller to
            // fetch.
            domain.SetData("fields", f);
        }

        [Fact]
        public void ChamaWSFillsTheFieldsOfAKnownEan()
        {
            Lookup("pt-BR", "1", "user", "pwd", "7896004700014", "", "", "RS");
            // A successful lookup is expected to return a single space.
            Assert.Equal(" ", result);
            Assert.Equal("2", f[0]);
            Assert.Equal("7896004700014", f[1]);
            Assert.Equal("30049099", f[2]);
            Assert.Equal("DIPIRONA SODICA 500MG 10 COMP", f[3]);
            Assert.Equal("00", f[7]);
            Assert.Equal("17,5", f[14]);
            Assert.Equal("33,05", f[15]);
            Assert.Equal("10,25", f[42]);
            Assert.Equal("Negativa", f[45]);
        }

        [Fact]
        public void ChamaWSReturnsTheFaultMessageAndKeepsTheRefValues()
        {
            // Pre-filling every entry shows whether a failed lookup leaves the ref values
            // untouched.
            for (int i = 0; i < f.Length; i++) f[i] = "kept";
            Lookup("pt-BR", "1", "user", "pwd", "0000000000000", "99999999", "nada", "SP");
            Assert.Contains("Nenhum produto encontrado", result);
            Assert.All(f, v => Assert.Equal("kept", v));
            // With EAN, NCM and description all empty, the message is expected to contain
            // "Informe".
            Lookup("pt-BR", "1", "user", "pwd", "", "", "", "SP");
            Assert.Contains("Informe", result);
        }

        [Fact]
        public void V3ListsTheProductsOfAnNcmUpToTheLimit()
        {
            wsProdutos ws = new wsProdutos { Url = ProdutosFixture.Url };
            // NCM 22021000 yields two products with limit "10"; limit "1" cuts the list to one.
            Assert.Equal(2, ws.retornarInformacoesProdutoV3("1", "user", "pwd", "", "22021000", "", "SP", "10").Length);
            Produto[] one = ws.retornarInformacoesProdutoV3("1", "user", "pwd", "", "22021000", "", "SP", "1");
            Assert.Single(one);
            Assert.Equal("REFRIGERANTE COLA 2L", one[0].nome);
            Assert.Equal(18.5m, one[0].aliquota_icms_varejo);
        }

        [Fact]
        public void V2AsyncRaisesCompletedWithTheProduct()
        {
            wsProdutos ws = new wsProdutos { Url = ProdutosFixture.Url };
            ManualResetEvent done = new ManualResetEvent(false);
            retornarInformacoesProdutoV2CompletedEventArgs args = null;
            // args is assigned before Set, so it is filled once WaitOne returns true.
            ws.retornarInformacoesProdutoV2Completed += (sender, e) => { args = e; done.Set(); };
            ws.retornarInformacoesProdutoV2Async("1", "user", "pwd", "", "", "guarana", "", "state");
            Assert.True(done.WaitOne(20000));
            Assert.Null(args.Error);
            // The last argument to the Async call comes back as UserState.
            Assert.Equal("state", args.UserState);
            Assert.Equal("7891000200205", args.Result.ean);
        }
    }
}
