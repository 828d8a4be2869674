/*
 * Lazily creates one shared SwearFilter for the language active on first access; later language
 * changes keep that same filter.
 */
using System;
using UnityEngine;
using Scorched.Core;
using CyviLin.Util;

namespace Scorched.Util
{
    public class SwearChecker
    {
        static SwearFilter instance = null;
        public static SwearFilter Instance
        {
            get
            {
                if (instance == null)
                    instance = new SwearFilter("Languages/" + LangManager.ActiveLanguage.ToString().ToLower() + "_rudewords");
                return instance;
            }
        }
    }
}
