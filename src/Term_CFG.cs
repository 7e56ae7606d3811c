/*
 * Keeps the settings of MODULY modules, each with two thermometer channels, in parallel per-module
 * arrays, and moves them to and from a line-based JSON-like text stored under TERMS/MODULES_CFG in
 * ADMIN.Config. The constructor fills every field with defaults and then overlays whatever the
 * stored text holds, so keys that are missing keep their defaults. cfgToJSON writes one quoted key
 * and value pair per line, with keys numbered per module and floats scaled by ten. JSONtoCfg
 * reverses this by cleaning each line into key:value form in the shared lines array, which the
 * findValue overloads then search by key prefix. Static helpers convert between real temperatures
 * and an offset integer encoding, and pass negative sentinel codes through unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace TEMP_CONTROLLER
{
    public class Term_CFG
    {

        /// <summary>
        /// Negative sentinel codes that cannot be confused with readings, since readings are
        /// encoded as 5000 plus tenths of a degree, which stays non-negative down to -500.0.
        /// </summary>
        public const int BAD_TEMP = -127;
        public const int NOT_JET_READED = -200;
        public const int NO_TERM = -255;

        public const byte MODULY = 9;
        public const byte LOCAL_TERMOMETERS = 2;    //ile termometrów na jednym module

        public int baudRate = 230400;

        public bool fastLoop;

        public string[] nazwaModulu = new string[MODULY];

        public bool[] T1_enabled = new bool[MODULY];
        public string[] T1_name = new string[MODULY];
        /// <summary>
        /// Float settings travel as whole tenths: ftoa multiplies by ten and rounds, and the float
        /// findValue divides by ten, so 1.5 is stored as 15 and read back as 1.5, while finer
        /// digits are lost.
        /// </summary>
        public float[] T1_ofset = new float[MODULY];
        public float[] T1_hist = new float[MODULY];
        public bool[] T1_min = new bool[MODULY];
        public bool[] T1_max = new bool[MODULY];
        public float[] T1_minVal = new float[MODULY];
        public float[] T1_maxVal = new float[MODULY];
        public int[] T1_outMin = new int[MODULY];
        public int[] T1_outMax = new int[MODULY];
        /// <summary>
        /// The T1_value and T2_value readings are not part of the serialized text; setDefaults sets
        /// them to NOT_JET_READED.
        /// </summary>
        public float[] T1_value = new float[MODULY];
        /// <summary>
        /// Read back with byte.TryParse, so a stored value outside 0 to 255 fails and leaves the
        /// field unchanged.
        /// </summary>
        public byte[] T1_delay = new byte[MODULY];

        public bool[] T2_enabled = new bool[MODULY];
        public string[] T2_name = new string[MODULY];
        public float[] T2_ofset = new float[MODULY];
        public float[] T2_hist = new float[MODULY];
        public bool[] T2_min = new bool[MODULY];
        public bool[] T2_max = new bool[MODULY];
        public float[] T2_minVal = new float[MODULY];
        public float[] T2_maxVal = new float[MODULY];
        public int[] T2_outMin = new int[MODULY];
        public int[] T2_outMax = new int[MODULY];
        public float[] T2_value = new float[MODULY];
        public byte[] T2_delay = new byte[MODULY];

        public bool[] noAC = new bool[MODULY];
        public int[] noAC_out = new int[MODULY];

        /// <summary>
        /// Defaults must come first, because loadCFG only overwrites fields whose keys are found
        /// and ignores the parse result.
        /// </summary>
        public Term_CFG()
        {
            setDefaults();

            loadCFG();
        }

        /// <summary>
        /// Values 0 and above are 5000 plus tenths of a degree, e.g. 5235 gives (5235-5000)/10 =
        /// 23.5 and 4877 gives -12.3; negative values are sentinel codes and come back unchanged.
        /// </summary>
        public static float tempToReal(int temp)
        {
            if (temp < 0)
                return temp;

            return (float)((temp - 5000) / 10d);
        }

        /// <summary>
        /// Inverse of tempToReal: 23.5 becomes 5000 + 235 = 5235. Anything below -126, which covers
        /// BAD_TEMP, NOT_JET_READED and NO_TERM, is truncated to an int and returned as a code
        /// instead.
        /// </summary>
        public static int realTempToInt(float temp)
        {
            if (temp < -126f)
                return (int)temp;

            int t = (int)Math.Round(temp * 10);

            return 5000 + t;
        }

        /// <summary>
        /// The sentinel checks work because tempToReal leaves negative codes unchanged, so temp
        /// equals the constant exactly; withDegrees only decides whether the unit suffix is
        /// appended.
        /// </summary>
        public static string tempToText(int val, bool withDegrees = false)
        {
            float temp = tempToReal(val);

            string st = "ºC";

            if (!withDegrees)
                st = "";

            if (temp == BAD_TEMP) return "Błąd";
            if (temp == NOT_JET_READED) return "Nie odcz."; //nie odczytano jeszcze
            if (temp == NO_TERM) return "Brak term.";

            // Any other value at or below BAD_TEMP is shown as an error.
            if (temp > BAD_TEMP)
                return temp.ToString("0.0") + st;
            else return "Błąd";
        }

        string btoa(bool wh) //boolean to int as string
        {
            if (wh)
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// Keeps one decimal place as an integer count of tenths: 2.0 gives "20" and -10 gives
        /// "-100".
        /// </summary>
        string ftoa(float wh) //float to int as string
        {
            return ((int)(Math.Round(wh * 10))).ToString();
        }

        string btoa(byte wh) // byte to string
        {
            return wh.ToString();
        }

        /// <summary>
        /// If the conversion throws or is not asked for, the text is kept, with '\' and '"'
        /// escaped as in JSON.
        /// </summary>
        string toUCS(string s, bool convert)
        {
            try
            {
                if (convert)
                    return ADMIN.PROCKI.UTF_TO_UCS2(s);
            }
            catch { ;}

            return s?.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// When no conversion is asked for or it throws, every backslash followed by a character is
        /// replaced by that character, so a backslash-quote becomes a quote and a doubled backslash
        /// becomes one; a successful conversion is returned without this step.
        /// </summary>
        string toUTF(string s, bool convert)
        {
            try
            {
                if (convert)
                    return ADMIN.PROCKI.UCS2_TO_UTF(s);
            }
            catch { ;}

            return Regex.Replace(s, "\\\\(.)", "$1");
        }

        /// <summary>
        /// Every value, numbers and booleans included, is written as a quoted string on its own
        /// line, and modules are separated by an empty line. withN decides whether module and
        /// channel names are included; without them JSONtoCfg later reports false, although the
        /// other fields still load. convert selects the UCS2 conversion for names.
        /// </summary>
        public string cfgToJSON(bool withN, bool convert)
        {
            string end = "\",\r\n";

            string cfg_js = "{\r\n";
                cfg_js += "\"baudRate\":\"" + baudRate.ToString() + end;  
                // bool.ToString gives True or False, which the bool findValue accepts because it
                // tests for a leading T.
                cfg_js += "\"fastLoop\":\"" + fastLoop.ToString() + end;  

            for (byte i = 0; i < MODULY; i++)
            {
                // The key suffix comes from byteToHEX of i-1, so modules 1 to 8 use 0 to 7 and
                // module 0 uses (byte)(-1), which wraps to 255 in the default unchecked context;
                // JSONtoCfg must build its keys the same way for them to match.
                string numer = ADMIN.PROCKI.byteToHEX((byte)(i-1), true)+"\":\"";

                if (withN)
                cfg_js += "\"nazwaModulu" + numer + toUCS(nazwaModulu[i], convert) + end;

                cfg_js += "\"T1_enabled" + numer + btoa(T1_enabled[i]) + end;

                if (withN)
                    cfg_js += "\"T1_name" + numer + toUCS(T1_name[i], convert) + end;

                cfg_js += "\"T1_ofset" + numer + ftoa(T1_ofset[i]) + end;
                cfg_js += "\"T1_hist" + numer + ftoa(T1_hist[i]) + end;
                cfg_js += "\"T1_min" + numer + btoa(T1_min[i]) + end;
                cfg_js += "\"T1_max" + numer + btoa(T1_max[i]) + end;
                cfg_js += "\"T1_minVal" + numer + ftoa(T1_minVal[i]) + end;
                cfg_js += "\"T1_maxVal" + numer + ftoa(T1_maxVal[i]) + end;
                cfg_js += "\"T1_outMin" + numer + T1_outMin[i].ToString() + end;
                cfg_js += "\"T1_outMax" + numer + T1_outMax[i].ToString() + end;
                cfg_js += "\"T1_delay" + numer + T1_delay[i].ToString() + end;

                cfg_js += "\"T2_enabled" + numer + btoa(T2_enabled[i]) + end;

                if (withN)
                    cfg_js += "\"T2_name" + numer + toUCS(T2_name[i], convert) + end;

                cfg_js += "\"T2_ofset" + numer + ftoa(T2_ofset[i]) + end;
                cfg_js += "\"T2_hist" + numer + ftoa(T2_hist[i]) + end;
                cfg_js += "\"T2_min" + numer + btoa(T2_min[i]) + end;
                cfg_js += "\"T2_max" + numer + btoa(T2_max[i]) + end;
                cfg_js += "\"T2_minVal" + numer + ftoa(T2_minVal[i]) + end;
                cfg_js += "\"T2_maxVal" + numer + ftoa(T2_maxVal[i]) + end;
                cfg_js += "\"T2_outMin" + numer + T2_outMin[i].ToString() + end;
                cfg_js += "\"T2_outMax" + numer + T2_outMax[i].ToString() + end;
                cfg_js += "\"T2_delay" + numer + T2_delay[i].ToString() + end;

                cfg_js += "\"noAC" + numer + btoa(noAC[i]) + end;
                // No end is added here, because the closing text depends on whether this is the
                // last module.
                cfg_js += "\"noAC_out" + numer + noAC_out[i].ToString();

                // Between modules the quote, comma and line break are added plus a blank line;
                // after the last module the value is closed and the brace ends the object, leaving
                // no trailing comma.
                if (i < MODULY - 1)
                    cfg_js += end + "\r\n";
                else
                    cfg_js += "\"\r\n}";
            }
            return cfg_js;
        }

        /// <summary>
        /// Cleaned key:value lines of the text last given to JSONtoCfg; every findValue overload
        /// searches this array, so they only work after JSONtoCfg has filled it.
        /// </summary>
        string[] lines;

        /// <summary>
        /// Case-insensitive prefix search: the first line that starts with key and has a colon
        /// after its first character wins, and the trimmed text after the first colon is returned,
        /// so colons inside the value survive. An empty string means not found to the typed
        /// overloads.
        /// </summary>
        string findValue(string key)
        {
            for (int i = 0; i < lines.Length; i++)
                if (lines[i].ToUpper().IndexOf(key.ToUpper()) == 0)
                    if (lines[i].IndexOf(":") > 0)
                    {
                        string val = lines[i];

                        return ADMIN.PROCKI.removeBeginSpaces(ADMIN.PROCKI.removeEndSpaces(val.Substring(val.IndexOf(":") + 1)));
                    }

            return "";
        }

        /// <summary>
        /// Same search for text values, but it reports success even for an empty value and passes
        /// the result through toUTF to undo escaping or the UCS2 conversion.
        /// </summary>
        bool findValue(string key, ref string val, bool convert)
        {
            for (int i = 0; i < lines.Length; i++)
                if (lines[i].ToUpper().IndexOf(key.ToUpper()) == 0)
                    if (lines[i].IndexOf(":") > 0)
                    {
                        string value = lines[i];

                        val = toUTF(ADMIN.PROCKI.removeBeginSpaces(ADMIN.PROCKI.removeEndSpaces(value.Substring(value.IndexOf(":") + 1))), convert);

                        return true;
                    }

            return false;
        }

        bool findValue(string key, ref bool val)
        {
            string value = findValue(key);

            if (!string.IsNullOrEmpty(value))
            {
                // Only the first character counts: a leading T or t, or 1, means true, so both "1"
                // from btoa and "True" from fastLoop.ToString read as true; anything else is
                // false.
                if (value.ToUpper()[0] == 'T' || value[0]=='1')
                    val = true;
                else
                    val = false;

                return true;
            }

            return false;
        }

        bool findValue(string key, ref int val)
        {
            string value = findValue(key);

            if (!string.IsNullOrEmpty(value))
            {
                int i = -1;

                // On a parse failure val keeps its previous value and false is returned.
                if (int.TryParse(value, out i))
                {
                    val = i;

                    return true;
                }
            }

            return false;
        }

        bool findValue(string key, ref byte val)
        {
            string value = findValue(key);

            if (!string.IsNullOrEmpty(value))
            {
                byte i = 0;

                if (byte.TryParse(value, out i))
                {
                    val = i;

                    return true;
                }
            }

            return false;
        }

        bool findValue(string key, ref float val)
        {
            string value = findValue(key);

            if (!string.IsNullOrEmpty(value))
            {
                float i = -1f;

                // The dot is swapped for the local decimal separator before a culture-dependent
                // parse, then the number is divided by ten to undo ftoa, so "25" yields 2.5.
                if (float.TryParse(ADMIN.PROCKI.ConvDotToDecimalSep(value), out i))
                {
                    val = (float)(i / 10d);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each lookup is combined with &amp;=, which does not short-circuit, so every key is tried
        /// and found values are stored even after one is missing. The result is true only if every
        /// key was found and parsed; fields with a missing key keep their current values.
        /// </summary>
        public bool JSONtoCfg(string json, bool convert)
        {
            lines = ADMIN.PROCKI.Split(json.Replace("\r",""), "\n");

            if (lines != null)
                if (lines.Length > 0)
                {
                    bool res = true;

                    for (int i = 0; i < lines.Length; i++)
                    {
                        string w = ADMIN.PROCKI.removeBeginSpaces(ADMIN.PROCKI.removeEndSpaces(lines[i]));

                        // Removes the trailing comma and the quotes that are not escaped, so a
                        // line becomes key:value for findValue; toUTF undoes the escapes.
                        if (w.LastIndexOf(",") == w.Length - 1)
                            w = w.Remove(w.Length - 1);

                        // The pattern matches either a backslash with the character after it, kept
                        // as is, or a bare quote, removed; "k":"a\"b" thus becomes k:a\"b, and
                        // toUTF later turns the escaped quote back into a quote.
                        lines[i] = Regex.Replace(w, "\\\\.|\"", m => m.Value == "\"" ? "" : m.Value);
                    }

                    res &= findValue("baudRate", ref baudRate);
                    res &= findValue("fastLoop", ref fastLoop);

                    for (byte i = 0; i < Term_CFG.MODULY; i++)
                    {
                        // The colon ends the key, so the prefix search cannot stop at a longer key
                        // that merely starts with the same text.
                        string numer = ADMIN.PROCKI.byteToHEX((byte)(i-1), true)+":";

                        res &= findValue("nazwaModulu" + numer, ref nazwaModulu[i], convert);                        

                        res &= findValue("T1_enabled" + numer, ref T1_enabled[i]);
                        res &= findValue("T1_name" + numer, ref T1_name[i], convert);
                        res &= findValue("T1_ofset" + numer, ref T1_ofset[i]);
                        res &= findValue("T1_hist" + numer, ref T1_hist[i]);
                        res &= findValue("T1_min" + numer, ref T1_min[i]);
                        res &= findValue("T1_max" + numer, ref T1_max[i]);
                        res &= findValue("T1_minVal" + numer, ref T1_minVal[i]);
                        res &= findValue("T1_maxVal" + numer, ref T1_maxVal[i]);
                        res &= findValue("T1_outMin" + numer, ref T1_outMin[i]);
                        res &= findValue("T1_outMax" + numer, ref T1_outMax[i]);
                        res &= findValue("T1_delay" + numer, ref T1_delay[i]);

                        res &= findValue("T2_enabled" + numer, ref T2_enabled[i]);
                        res &= findValue("T2_name" + numer, ref T2_name[i], convert);
                        res &= findValue("T2_ofset" + numer, ref T2_ofset[i]);
                        res &= findValue("T2_hist" + numer, ref T2_hist[i]);
                        res &= findValue("T2_min" + numer, ref T2_min[i]);
                        res &= findValue("T2_max" + numer, ref T2_max[i]);
                        res &= findValue("T2_minVal" + numer, ref T2_minVal[i]);
                        res &= findValue("T2_maxVal" + numer, ref T2_maxVal[i]);
                        res &= findValue("T2_outMin" + numer, ref T2_outMin[i]);
                        res &= findValue("T2_outMax" + numer, ref T2_outMax[i]);
                        res &= findValue("T2_delay" + numer, ref T2_delay[i]);

                        res &= findValue("noAC" + numer, ref noAC[i]);
                        res &= findValue("noAC_out" + numer, ref noAC_out[i]);

                    }
                    return res;
                }

            return false;
        }

        public void loadCFG()
        {
            // An empty or missing stored value leaves the defaults in place; the result of
            // JSONtoCfg is not checked, so a partial text loads what it can.
            string js = ADMIN.PROCKI.StringToNonPrintingChars(ADMIN.Config.ReadValue("TERMS", "MODULES_CFG"));

            if (!string.IsNullOrEmpty(js))
                JSONtoCfg(js,false);
        }

        public void saveCFG()
        {
            // Names are always included so loadCFG reads back a complete set; no UCS2 conversion
            // is used in either direction.
            string json = cfgToJSON(true,false);
            ADMIN.Config.WriteValue("TERMS", "MODULES_CFG", ADMIN.PROCKI.StringFromNonPrintingChars(json));
        }

        public void setDefaults()
        {
            baudRate = 230400;

            fastLoop = false;

            for (byte i = 0; i < MODULY; i++)
            {
                nazwaModulu[i] = "Moduł adr: " + ADMIN.PROCKI.byteToHEX((byte)(i-1), true);

                // The default output number is the module index capped at 7, so modules 7 and 8
                // both default to 7.
                byte def_out = i;

                if (def_out > 7)
                    def_out = 7;

                T1_enabled[i] = false;
                T1_name[i] = "T1";
                T1_ofset[i] = 0;
                T1_hist[i] = 2;
                T1_min[i] = false;
                T1_max[i] = false;
                T1_minVal[i] = -10;
                T1_maxVal[i] = 10;
                T1_outMin[i] = def_out;
                T1_outMax[i] = def_out;
                T1_value[i] = NOT_JET_READED;
                T1_delay[i] = 60;

                T2_enabled[i] = false;
                T2_name[i] = "T2";
                T2_ofset[i] = 0;
                T2_hist[i] = 2;
                T2_min[i] = false;
                T2_max[i] = false;
                T2_minVal[i] = -10;
                T2_maxVal[i] = 10;
                T2_outMin[i] = def_out;
                T2_outMax[i] = def_out;
                T2_value[i] = NOT_JET_READED;
                T2_delay[i] = 60;

                noAC[i] = false;
                noAC_out[i] = def_out;    
            }
            // Set after the loop so module 0 replaces the generic name it was given there.
            nazwaModulu[0] = "Moduł wbudowany w sterownik";
        }
    }
}
