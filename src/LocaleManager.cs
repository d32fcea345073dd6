/*
 * Lazily creates a shared LocaleManager through instance. Its ReplaceMacrosItem fills
 * caller-supplied values into a text, but of all macro keys it acts only on {petName}, replacing
 * every occurrence with the value that follows that key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class LocaleManager
{
    private static LocaleManager _instance;
    public static LocaleManager instance {
        get {
            if (_instance == null) {
                _instance = new LocaleManager();
            }

            return _instance;
        }
    }

    public LocaleManager()
    {

    }

    public string ReplaceMacrosItem(string input, IList<string> macros = null)
    {
        // Null input is logged as a warning and turned into an empty string, so callers never
        // receive null.
        if (input == null)
        {
            Debug.LogWarning("Input text is null");
            return string.Empty;
        }
        string res = input;
        List<string> macrosList = new List<string>();
        if(macros != null)
            macrosList.AddRange(macros.ToList());
        // The list alternates key and value, so i steps by two and macrosList[i + 1] is the
        // replacement.
        for (int i = 0; i < macrosList.Count; i+=2)
        {
            if (!res.Contains(macrosList[i]))
                continue;
            switch (macrosList[i])
            {
                case (Macros.PET_NAME):
                {
                    res = res.Replace(macrosList[i], macrosList[i + 1]);
                    break;
                }
            }
        }
        return res;
    }
}
