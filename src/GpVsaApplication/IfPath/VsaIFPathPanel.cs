/*
 * Builds the soft-key menu for choosing the VSA IF path. InitializePanel first groups six
 * bandwidth keys into a one-of-N list bound to the VsaIFPathMode parameter. It then sets up an
 * Auto key tied to the IFPathModeAuto boolean, followed by the bandwidth keys, hiding or leaving
 * out those that the PlatformDatabase table and IFPathStateHelpers report as unavailable. Each key
 * returns to the previous panel when pressed, and label strings come from ModeSetupPanel's
 * resources.
 */
using System;
using System.Resources;
using System.Collections;
using Keysight.SA.Data;
using Agilent.SA.UI.VSA.Common;
using Agilent.SA.Measurements;
using Agilent.SA.Measurements.VSA;
using Agilent.SA.AppCommon;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Application;

namespace Agilent.SA.GPVSA
{
    /// <summary>
    /// Soft panel for the VSA IF path selection.
    /// </summary>
    public class VsaIFPathPanel : VsaPanelBase
    {
        /// <summary>
        /// The Auto key is outside the one-of-N list and drives the IFPathModeAuto boolean rather
        /// than the path mode.
        /// </summary>
        IAutoSoftKeyInfo _Auto;
        IOneOfNSelectionSoftKeyInfo _B10M;
        IOneOfNSelectionSoftKeyInfo _B25M;
        IOneOfNSelectionSoftKeyInfo _B40M;
        IOneOfNSelectionSoftKeyInfo _B140M;
        IOneOfNSelectionSoftKeyInfo _B160M;
        IOneOfNSelectionSoftKeyInfo _B255M;

        #region Constructor
        public VsaIFPathPanel(IDataDictionary data) : base(data)
        {
        }
        #endregion Constructor

        #region Initialization
        protected override void InitializePanel()
        {
            base.InitializePanel();

            // Ties the six bandwidth keys to VsaIFPathMode; each key's ButtonData, set below, is
            // the mode value it stands for.
            BindParameter();

            ResourceManager res = ResourceMgr;
            // The table must hold a bool under DIFB25MAvailable, DIFB40MAvailable and
            // WBDIFAvailable, because the unboxing casts below throw if an entry is missing or is
            // not a bool.
            Hashtable table = _dataDictionary.SafeGet<Hashtable>("PlatformDatabase");

            // This is the same help topic as the IF Path key in ModeSetupPanel that opens this
            // panel, and every key here reuses it.
            HelpContext = 30300;

            _Auto.ButtonStyle = ImmediateActionStyle.Action;
            _Auto.BranchContext = SoftPanelInfo.ReturnToPrevious;
            _Auto.SelectedBooleanParameter = _dataDictionary.SafeGet<IBooleanParameter>("IFPathModeAuto");
            _Auto.HelpContext = 30300;
            this.Add(_Auto);

            _B10M.ButtonStyle = ImmediateActionStyle.Action;
            _B10M.ButtonData = VsaIFPathMode.NB10MHz;
            _B10M.BranchContext = SoftPanelInfo.ReturnToPrevious;
            _B10M.HelpContext = 30300;
            this.Add(_B10M);

            _B25M.ButtonStyle = ImmediateActionStyle.Action;
            _B25M.ButtonData = VsaIFPathMode.DIFB25MHz;
            _B25M.BranchContext = SoftPanelInfo.ReturnToPrevious;
            _B25M.Visible = (bool)table["DIFB25MAvailable"];
            _B25M.HelpContext = 30300;
            this.Add(_B25M);

            _B40M.ButtonStyle = ImmediateActionStyle.Action;
            _B40M.ButtonData = VsaIFPathMode.DIFB40MHz;
            _B40M.BranchContext = SoftPanelInfo.ReturnToPrevious;
            _B40M.Visible = (bool)table["DIFB40MAvailable"];
            _B40M.HelpContext = 30300;
            this.Add(_B40M);

            // Wideband keys are added only when the platform reports the wideband IF; otherwise
            // the panel holds just the Auto, 10, 25 and 40 MHz keys.
            if ((bool)table["WBDIFAvailable"] == true)
            {
                _B140M.ButtonStyle = ImmediateActionStyle.Action;
                _B140M.BranchContext = SoftPanelInfo.ReturnToPrevious;
                // One key serves 85, 125 or 140 MHz, checked in that order. With 255 MHz hardware
                // this key is hidden and _B255M, whose visibility uses the same test, shows
                // instead. The 140 MHz case keeps the key's default label.
                if (IFPathStateHelpers.IsWBDIF255MHz(_dataDictionary))
                {
                    _B140M.Visible = false;
                }
                else if (IFPathStateHelpers.IsWBDIF85MHz(table))
                {
                    _B140M.ButtonData = VsaIFPathMode.WBDIF85MHz;
                    _B140M.LabelText1 = ResString(res, "_B85M_LabelText1");
                }
                else if (IFPathStateHelpers.IsWBDIF125MHz(table))
                {
                    _B140M.ButtonData = VsaIFPathMode.WBDIF125MHz;
                    _B140M.LabelText1 = ResString(res, "_B125M_LabelText1");
                }
                else
                {
                    _B140M.ButtonData = VsaIFPathMode.WBDIF140MHz;
                }
                _B140M.HelpContext = 30300;
                this.Add(_B140M);

                _B160M.ButtonStyle = ImmediateActionStyle.Action;
                _B160M.ButtonData = VsaIFPathMode.WBDIF160MHz;
                _B160M.BranchContext = SoftPanelInfo.ReturnToPrevious;
                _B160M.Visible = IFPathStateHelpers.IsWBPathExtended(_dataDictionary);
                _B160M.HelpContext = 30300;
                this.Add(_B160M);

                _B255M.ButtonStyle = ImmediateActionStyle.Action;
                _B255M.ButtonData = VsaIFPathMode.WBDIF255MHz;
                _B255M.BranchContext = SoftPanelInfo.ReturnToPrevious;
                _B255M.Visible = IFPathStateHelpers.IsWBDIF255MHz(_dataDictionary);
                _B255M.HelpContext = 30300;
                this.Add(_B255M);
            }
        }

        private void BindParameter()
        {
            OneOfNInfoList ifPathInfoList = new OneOfNInfoList(new IOneOfNSelectionInfo[] { _B10M, _B25M, _B40M, _B140M, _B160M, _B255M });
            ifPathInfoList.BindParameter = (IParameter)_dataDictionary.SafeGet(NameStringIFPath.VsaIFPathMode);
            OneOfNInfoListCollection.Add(ifPathInfoList);
        }
        #endregion Initialization

        #region Resources
        protected override ResourceManager ResourceMgr
        {
            // A new ResourceManager over ModeSetupPanel's resources is built on every access, so
            // the _B85M and _B125M label strings must exist there.
            get { return new ResourceManager(typeof(Agilent.SA.GPVSA.ModeSetupPanel)); }
        }
        #endregion Resources
    }
}
