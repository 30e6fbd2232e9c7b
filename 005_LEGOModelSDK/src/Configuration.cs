/*
 * Plain serializable classes that mirror a JSON configuration document for Unity's JsonUtility,
 * which matches JSON keys to these field names, so renaming a field stops it from being read.
 * ConfigurationContainer is the root and holds one Configuration; its ToString turns the whole
 * tree back into JSON. Every scalar value is kept as a string, and callers parse it as needed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.ModelSDK
{
    [Serializable]
    public class Endpoint
    {
        public string name = "";
        public string url = "";
    }

    [Serializable]
    public class SubTheme
    {
        public string catalogType = "";
        public string text = "";
    }

    [Serializable]
    public class Franchise
    {
        public string name = "";
        public List<SubTheme> subthemes = null;
    }

    [Serializable]
    public class CustomValues
    {
        /// <summary>
        /// Each setting is held as raw text and stays empty when its key is absent from the JSON.
        /// </summary>
        public string four_plus_skus = "";
        public string modular_skus = "";
        public string appversion = "";
        public string clearcacheguid = "";
        public string enablenps = "";
        public string getparents = "";
        public string npscompletioncondition = "";
        public string searchkey = "";
        public string youngbuilders_skus = "";
        public string legoidclientid = "";
    }

    [Serializable]
    public class Configuration
    {
        public List<Endpoint> endpoints;
        public List<Franchise> catalogitems;
        public List<Endpoint> assets;
        public CustomValues customvalues;
        public string killswitch = "";
        public string legotracking = "";
        public string litetracking = "";
        public string minimumversion = "";
        public string notracking = "";
        public string platform = "";
        public string tracking = "";
        public string trackingsampling = "";
        public string experience = "";
    }

    [Serializable]
    public class ConfigurationContainer
    {
        public Configuration configuration;

        public override string ToString()
        {
            // Serializes the container and everything below it with JsonUtility's default compact
            // formatting.
            return JsonUtility.ToJson(this);
        }
    }
}
