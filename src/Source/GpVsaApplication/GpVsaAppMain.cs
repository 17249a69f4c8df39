#region Using directives

using System;
using Agilent.SA.InstInterfaces;
using Agilent.Sa.SystemBase;
using Agilent.Sa.UI.Controls;
using System.Xml.Serialization;

#endregion //Using directives

namespace Agilent.SA.GPVSA
{
	/// <summary>
	/// Application Main class which holds the applications main window and supplies the main()
	/// entry point.  
	/// </summary>
    class GpVsaAppMain : ApplicationMainBase
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread. DoMain gets this class
        /// and GpVsaMainForm as the form type.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            DoMain<GpVsaAppMain, GpVsaMainForm>(args);
        }
    }
}
