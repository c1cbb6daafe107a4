/*
 * Process-wide data held in a singleton: the entry executable's name, the application's base
 * directory and a shared settings object.
 */
using System;
using System.Windows.Controls;
using obdaTix.Model;
using System.Runtime.CompilerServices;
using obdaTix.View;
using Stan;
using System.Reflection;

namespace obdaTix
{
    public sealed class GData : Singleton<GData>
    {
        public static String ProgName
        {
            get { return GetProgName(); }
        }

        public static String GetProgName()
        {
            return Assembly.GetEntryAssembly().GetName().Name;
        }

        public static string GetProgPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        [NonSerialized]
        public int Reserv;

        public shSetSettings settings = new shSetSettings();


        /// <summary>
        /// Private, so code outside the class cannot create further instances with new.
        /// </summary>
        private GData() 
        {
        }
    }
}
