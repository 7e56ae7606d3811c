/*
 * Saves changed module settings to config.ini, reloads them in a fresh instance, then prints
 * sample readings as text.
 */
using System;
using TEMP_CONTROLLER;

// Przykład: ustawienia modułów zapisane w config.ini i wczytane z powrotem.
Term_CFG cfg = new Term_CFG();
Console.WriteLine("Loaded: " + cfg.nazwaModulu[1] + ", T1 max " + cfg.T1_maxVal[1] + ", delay " + cfg.T1_delay[1]);

cfg.nazwaModulu[1] = "Chłodnia";
cfg.T1_enabled[1] = true;
cfg.T1_max[1] = true;
cfg.T1_maxVal[1] = 4.5f;
// d % 250 + 5 stays in 5..254 and never equals d (60 becomes 65), so each run shows a changed
// delay.
cfg.T1_delay[1] = (byte)(cfg.T1_delay[1] % 250 + 5);
cfg.saveCFG();

Term_CFG loaded = new Term_CFG();
Console.WriteLine("Saved:  " + loaded.nazwaModulu[1] + ", T1 max " + loaded.T1_maxVal[1] + ", delay " + loaded.T1_delay[1]);

foreach (int reading in new[] { 5215, 4900, Term_CFG.BAD_TEMP, Term_CFG.NOT_JET_READED, Term_CFG.NO_TERM })
    Console.WriteLine(reading + " -> " + Term_CFG.tempToText(reading, true));
