/*
 * Checks Term_CFG conversions, text output, defaults, JSON export and import, and persistence in
 * config.ini. Each test starts and ends with no config.ini, because every new Term_CFG reads that
 * file and would pick up an earlier test's save. Import is checked against export, so a round trip
 * must reproduce identical export text.
 */
using System;
using System.IO;
using TEMP_CONTROLLER;
using Xunit;

// Every new Term_CFG() reads the one config.ini in the program's folder, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TEMP_CONTROLLER.Tests
{
    public class TermCfgTests : IDisposable
    {
        /// <summary>
        /// Same path a new Term_CFG reads, next to the test binaries, so deleting it here resets
        /// what the constructor loads.
        /// </summary>
        static readonly string ini = Path.Combine(AppContext.BaseDirectory, "config.ini");

        public TermCfgTests()
        {
            File.Delete(ini);
        }

        public void Dispose()
        {
            File.Delete(ini);
        }

        [Fact]
        public void Readings_convert_both_ways_and_show_as_text()
        {
            // Both readings fit temp = reading / 10 - 500: 5215 gives 21.5 and 4900 gives -10.0.
            Assert.Equal(21.5f, Term_CFG.tempToReal(5215));
            Assert.Equal(5215, Term_CFG.realTempToInt(21.5f));

            // Special codes must come back unchanged through the float conversion and back.
            foreach (int code in new[] { Term_CFG.BAD_TEMP, Term_CFG.NOT_JET_READED, Term_CFG.NO_TERM })
                Assert.Equal(code, Term_CFG.realTempToInt(Term_CFG.tempToReal(code)));

            Assert.Equal("21.5ºC", Term_CFG.tempToText(5215, true));
            Assert.Equal("-10.0", Term_CFG.tempToText(4900));
            Assert.Equal("Błąd", Term_CFG.tempToText(-127));
            Assert.Equal("Nie odcz.", Term_CFG.tempToText(-200));
            Assert.Equal("Brak term.", Term_CFG.tempToText(-255));
            // -150 matches none of the three texts above yet still shows as an error.
            Assert.Equal("Błąd", Term_CFG.tempToText(-150));
        }

        [Fact]
        public void Defaults_name_the_modules_and_cap_outputs_at_7()
        {
            Term_CFG cfg = new Term_CFG();
            cfg.baudRate = 9600;
            cfg.setDefaults();

            Assert.Equal(230400, cfg.baudRate);
            Assert.Equal("Moduł wbudowany w sterownik", cfg.nazwaModulu[0]);
            Assert.Equal("Moduł adr: 00", cfg.nazwaModulu[1]);
            // Default outputs follow the index up to 7: index 3 gets 3, index 8 gets 7.
            Assert.Equal(3, cfg.T1_outMax[3]);
            Assert.Equal(7, cfg.T2_outMin[8]);
            Assert.Equal(7, cfg.noAC_out[8]);
            Assert.Equal(Term_CFG.NOT_JET_READED, cfg.T1_value[4]);
        }

        [Fact]
        public void Export_writes_names_only_when_asked_and_in_UCS2_when_converting()
        {
            Term_CFG cfg = new Term_CFG();
            cfg.T1_ofset[2] = -1.5f;

            string plain = cfg.cfgToJSON(true, false);
            // Export writes one quoted key and value per line with CRLF, booleans as True/False
            // text.
            Assert.StartsWith("{\r\n\"baudRate\":\"230400\",\r\n\"fastLoop\":\"False\",\r\n", plain);
            Assert.Contains("\"nazwaModuluFF\":\"Moduł wbudowany w sterownik\",\r\n", plain);
            // Index 2 is written with suffix 01 and index 0 with FF, and offsets go out in tenths:
            // -1.5 becomes -15.
            Assert.Contains("\"T1_ofset01\":\"-15\",\r\n", plain);
            Assert.EndsWith("\"noAC_out07\":\"7\"\r\n}", plain);

            Assert.DoesNotContain("name", cfg.cfgToJSON(false, false));

            // With conversion on, names are written as hex UCS2 digits instead of plain text.
            Assert.Contains("\"T2_name00\":\"00540032\",", cfg.cfgToJSON(true, true));
        }

        [Fact]
        public void Import_restores_what_export_wrote()
        {
            Term_CFG src = new Term_CFG();
            src.fastLoop = true;
            src.nazwaModulu[0] = "Kotłownia";
            src.T1_enabled[1] = true;
            src.T1_minVal[1] = -12.5f;
            src.T1_min[1] = true;
            src.T2_name[5] = "Zewnątrz";
            src.T2_maxVal[5] = 30.5f;
            src.T2_delay[5] = 200;
            src.noAC[8] = true;
            src.noAC_out[8] = 2;

            // Both plain and converted exports must import into a fresh instance and export
            // identically.
            foreach (bool convert in new[] { false, true })
            {
                Term_CFG dst = new Term_CFG();
                Assert.True(dst.JSONtoCfg(src.cfgToJSON(true, convert), convert));
                Assert.Equal(src.cfgToJSON(true, false), dst.cfgToJSON(true, false));
            }
        }

        [Fact]
        public void Import_reports_missing_or_bad_keys_but_loads_the_rest()
        {
            Term_CFG src = new Term_CFG();
            src.T1_hist[4] = 0.5f;

            Term_CFG dst = new Term_CFG();
            // Export without names makes import return false, but values it carried, like this
            // hysteresis, still load.
            Assert.False(dst.JSONtoCfg(src.cfgToJSON(false, false), false));
            Assert.Equal(0.5f, dst.T1_hist[4]);

            dst.T1_delay[4] = 5;
            // 300 cannot be a delay of the byte range, so import fails and index 4, keyed as 03,
            // keeps 5.
            Assert.False(dst.JSONtoCfg(src.cfgToJSON(true, false).Replace("\"T1_delay03\":\"60\"", "\"T1_delay03\":\"300\""), false));
            Assert.Equal(5, dst.T1_delay[4]);

            // A name that is not UCS2 text is kept as it stands.
            Assert.True(dst.JSONtoCfg(src.cfgToJSON(true, false), true));
            Assert.Equal("T1", dst.T1_name[0]);

            Assert.False(dst.JSONtoCfg("", false));
        }

        [Fact]
        public void Saved_settings_come_back_in_a_new_instance()
        {
            Term_CFG cfg = new Term_CFG();
            Assert.Equal(230400, cfg.baudRate);

            // A foreign section written first must survive both saves.
            File.WriteAllText(ini, "[INNE]\nX=1\n");
            cfg.saveCFG();
            cfg.baudRate = 115200;
            cfg.T1_name[3] = "Chłodnia \\ 1";
            cfg.T2_minVal[3] = -22.5f;
            cfg.saveCFG();

            Term_CFG loaded = new Term_CFG();
            Assert.Equal(115200, loaded.baudRate);
            Assert.Equal("Chłodnia \\ 1", loaded.T1_name[3]);
            Assert.Equal(-22.5f, loaded.T2_minVal[3]);
            // Saving twice must replace the MODULES_CFG line, not append a second one.
            Assert.Single(File.ReadAllLines(ini), l => l.StartsWith("MODULES_CFG="));
            Assert.Equal("1", ADMIN.Config.ReadValue("INNE", "X"));
        }
    }
}
