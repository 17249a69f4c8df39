#region Using directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.SA.InstInterfaces;

using Agilent.Sa.SystemBase;
using Agilent.SA.Application;
using Agilent.SA.Application.Controls;
using Agilent.Sa.UI.Controls;
using Agilent.SA.AppCommon;
using Agilent.SA.FrameworkCore;
using Agilent.SA.Measurements.VSA;
using Keysight.SA.Utilities;
using NumberLib;
using Agilent.Physics.SA;
using Microsoft.Win32;


#endregion //Using directives

namespace Agilent.SA.GPVSA
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
    public class GpVsaMainForm : ApplicationFormBase
	{
		/// <summary>
		/// Disposed in Dispose(bool). The designer code assigns it.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public GpVsaMainForm() : base()
		{
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad( e );

            // Must follow base.OnLoad. "GPVSA" must match the ApplicationName set in
            // GpVsaApplication.
            Start<GpVsaApplication>("GPVSA");

		}

		protected override void CreateView()
		{
			// The view is built in the Software instrument style and bound to the started
			// application.
			_theAppView = new GpVsaAppDisplay(InstrumentStyle.Software, _theApp);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Text = "GpVsaMainForm";
		}
		#endregion
    }
}
