/*
 * Builds two static lookup tables at startup from Unity text resources. The first holds named
 * strings from the language folder that matches the system language, plus custom_product. The
 * second holds named arrays from arrays, whose items may point back at strings. Init fills both
 * tables once; GetStringByName and GetArrayByName then read them from anywhere, so Init must
 * finish before any UI asks for text. Both lookups return empty results for unknown names instead
 * of failing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security;
using Mono.Xml;

public class StringRes :MonoBehaviour {
    /// <summary>
    /// Keyed by each element's name attribute and shared by the language file and custom_product,
    /// so a name may appear in only one of them.
    /// </summary>
    private static Dictionary<string, string> mNameToStringDic = new Dictionary<string, string>();
    /// <summary>
    /// Item order follows the XML; items that referenced a string already hold the resolved text.
    /// </summary>
    private static Dictionary<string, List<string>> mNameToArrayDic = new Dictionary<string, List<string>>();

    public static void Init()
    {
        string lan = "en";
        string stringsXml = string.Empty;
        string arraysXml = Resources.Load<TextAsset>("arrays").text;
        // Maps the device language to a resource folder name: ChineseTraditional loads
        // "zh-rTW/strings", Russian loads "ru/strings", and any unlisted language falls back to
        // "en/strings".
        switch (Application.systemLanguage)
        {
            case SystemLanguage.ChineseSimplified:
                lan = "zh";
                break;
            case SystemLanguage.ChineseTraditional:
                lan = "zh-rTW";
                break;
            case SystemLanguage.Chinese:
                lan = "zh";
                break;
            case SystemLanguage.Russian:
                lan = "ru";
                break;
            case SystemLanguage.German:
                lan = "de";
                break;
            case SystemLanguage.English:
                lan = "en";
                break;
            case SystemLanguage.Spanish:
                lan = "es";
                break;
            case SystemLanguage.French:
                lan = "fr";
                break;
            case SystemLanguage.Italian:
                lan = "it";
                break;
            case SystemLanguage.Japanese:
                lan = "ja";
                break;
            case SystemLanguage.Korean:
                lan = "ko";
                break;
            case SystemLanguage.Portuguese:
                lan = "pt";
			break;
	    	default:
			lan = "en";
			break;
        }
        // Published in CCGlobal.lan for other code to read.
        CCGlobal.lan = lan;
        Debug.Log("systemLanguage: " + Application.systemLanguage);
        stringsXml = Resources.Load<TextAsset>(lan + "/strings").text;
        SecurityParser p = new SecurityParser();
        p.LoadXml(stringsXml);
        SecurityElement se = p.ToXml();
        if (se != null)
        {
            foreach (SecurityElement e in se.Children)
            {
                // Only direct children tagged string are kept; other tags in the file are ignored.
                if (e.Tag == "string")
                {
                    // Dictionary.Add throws on a repeated name, so calling Init twice, or
                    // repeating a name within or across the two string files, stops loading.
                    mNameToStringDic.Add(e.Attribute("name"), e.Text);
                }
                
            }
        }


        //custom_product.xml
        string customString = Resources.Load<TextAsset>("custom_product").text;
        Mono.Xml.SecurityParser p2 = new Mono.Xml.SecurityParser();
        p2.LoadXml(customString);
        SecurityElement se2 = p2.ToXml();
        if (se2 != null)
        {
            foreach (SecurityElement e in se2.Children)
            {
                if (e.Tag == "string")
                {
                    mNameToStringDic.Add(e.Attribute("name"), e.Text);
                }

            }
        }



        // Arrays are parsed last so "@string/" references resolve against the already filled
        // string table; the first parser is reused for this.
        p.LoadXml(arraysXml);
        se = p.ToXml();
        if (se != null)
        {
            foreach (SecurityElement e in se.Children)
            {
                // A new list is made for every child, so a child with any other tag is still
                // stored under its name with an empty list.
                List<string> list = new List<string>();
                if (e.Tag == "string-array")
                {
                    foreach(SecurityElement subE in e.Children)
                    {
                        // An empty item keeps its slot as an empty string, so later items keep
                        // their index positions.
                        if (subE.Text == null)
                        {
                            list.Add(string.Empty);
                        } else if (subE.Text.StartsWith("@string/"))
                        {
                            // Strips the 8-character "@string/" prefix, so "@string/ok" looks up
                            // "ok"; an unknown name yields an empty string.
                            list.Add(GetStringByName(subE.Text.Substring(8)));
                        }
                        else
                        {
                            list.Add(subE.Text);
                        }
                    }
                }
                else if (e.Tag == "integer-array")
                {
                    // Integer items are kept as raw text, not converted to numbers.
                    foreach (SecurityElement subE in e.Children)
                    {
                        list.Add(subE.Text);
                    }
                }
                mNameToArrayDic.Add(e.Attribute("name"), list);
            }
        }
    }

    /// <summary>
    /// Turns each literal backslash-n pair into a real line break, so "a\nb" in the XML becomes two
    /// lines; an unknown name gives an empty string.
    /// </summary>
    public static string GetStringByName(string s)
    {
        string result;
        if (mNameToStringDic.TryGetValue(s, out result))
        {
            return result.Replace(@"\n","\n");
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the cached list itself, so a caller that changes it alters what later callers get;
    /// an unknown name gives a fresh empty list.
    /// </summary>
    public static List<string> GetArrayByName(string s)
    {
        List<string> result;
        if (mNameToArrayDic.TryGetValue(s, out result))
        {
            return result;
        }
        return new List<string>();
    }

}
