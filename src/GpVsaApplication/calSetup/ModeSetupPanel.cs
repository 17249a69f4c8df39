/*
 * Builds the mode setup menu: a spectrum mirror rotary, a branch to the fixed equalization panel,
 * and an IF Path status key that opens VsaIFPathPanel. The key's readback shows the formatted
 * VsaIFPathMode value. It is refreshed when that parameter changes, through a handler added in
 * ConnectEvents and removed in DisconnectEvents, and again when the panel becomes active. Each
 * refresh is queued on the soft panel rather than run in the handler.
 */
using System;
using System.Resources;
using System.Collections;
using Keysight.SA.Data;
using Agilent.SA.UI.VSA.Common;
using Agilent.SA.Measurements.VSA;
using Agilent.SA.AppCommon;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.Utils;
using System.Windows.Forms;
using static Agilent.SA.Types.ExtensionMethods;

namespace Agilent.SA.GPVSA
{
	internal class ModeSetupPanel : VsaPanelBase
	{
		IRotarySoftKeyInfo _mirror;
        IBranchSoftKeyInfo _fixedEq;

        IAutoOneOfNSoftKeyInfo _IFPathSelection_Btn;

		public ModeSetupPanel(IDataDictionary data) : base(data)
		{
            // Refreshing on activation keeps the readback current even if the mode changed while
            // the ValueChanged handler was detached.
            ActiveContext += OnIFPathModeChanged;
		}

		protected override void InitializePanel()
		{
			base.InitializePanel();

			ResourceManager res = ResourceMgr;

			HelpContext = 25882;

			_mirror.ButtonStyle = RotaryStyle.Menu;
			_mirror.AddElement(ResString(res, "_mirror_LeftLabel"), SpectrumOrderType.SpectrumNormal);
			_mirror.AddElement(ResString(res, "_mirror_RightLabel"), SpectrumOrderType.SpectrumInverted);
			// The two rotary elements map to the normal and inverted values of the MirrorSpectrum
			// enum parameter.
			_mirror.SelectedEnumParameter = _dataDictionary[NameStringMeas.MirrorSpectrum] as IEnumParameter;
			_mirror.HelpContext = 25755;


			this.Add(_mirror);

			//==========================================================================
			// Fixed EQ                                                  18.0 S/W 07-259
			//==========================================================================
			_fixedEq.ButtonStyle = BranchStyle.Menu;
			_fixedEq.BranchContext = new SoftPanelActivationInfo(typeof(FixedEqPanel));

			this.Add(_fixedEq);

			//==========================================================================
			// IF Path Selection
			//==========================================================================
			_IFPathSelection_Btn.LabelText1 = "IF Path";
			_IFPathSelection_Btn.Position = 2;
			_IFPathSelection_Btn.KeyState = SoftKeyStates.Enabled;
			_IFPathSelection_Btn.Name = "_IFPathSelection_Btn";
			_IFPathSelection_Btn.SelectedBooleanParameter = _dataDictionary.SafeGet<IBooleanParameter>("IFPathModeAuto");
			_IFPathSelection_Btn.ButtonStyle = BranchStyle.Status;
            // Visible and Enabled both follow the platform's IfPathSelectable flag, so without it
            // the key neither shows nor responds.
            bool showIfPathSelectBtn = _dataDictionary.SafeGet<Hashtable>("PlatformDatabase").SafeGet<bool>("IfPathSelectable");
            _IFPathSelection_Btn.Visible = showIfPathSelectBtn;
            _IFPathSelection_Btn.Enabled = showIfPathSelectBtn;
			_IFPathSelection_Btn.BranchContext = new SoftPanelActivationInfo(typeof(VsaIFPathPanel));
			_IFPathSelection_Btn.HelpContext = 30300;
			this.Add(_IFPathSelection_Btn);


		}

		protected override void ConnectEvents()
		{
			base.ConnectEvents();
			IEnumParameter ifPathMode = _dataDictionary.SafeGet<IEnumParameter>(NameStringIFPath.VsaIFPathMode);
			// This must stay paired with the removal in DisconnectEvents; a handler left attached
			// would keep updating this panel's key after disconnect.
			ifPathMode.ValueChanged += OnIFPathModeChanged;
		}

		protected override void DisconnectEvents()
		{
			base.DisconnectEvents();
			IEnumParameter ifPathMode = _dataDictionary.SafeGet<IEnumParameter>(NameStringIFPath.VsaIFPathMode);
			ifPathMode.ValueChanged -= OnIFPathModeChanged;
		}

        private void OnIFPathModeChanged(object sender, EventArgs e)
        {
            MethodInvoker del = () => UpdateIFPathMode();
            // The update is queued asynchronously on the soft panel, so the readback changes after
            // this handler returns, on the panel's thread.
            this.SoftPanel.SafeBeginInvoke(del);
        }

        private void UpdateIFPathMode()
        {
            IEnumParameter ifPathMode = _dataDictionary.SafeGet<IEnumParameter>(NameStringIFPath.VsaIFPathMode);
            _IFPathSelection_Btn.Readback1 = ifPathMode.FormattedValue;
        }
    }

}
