/*
 * Builds the fixed equalization menu with two keys. One is a three-way mode choice bound to the
 * FixedEQMode parameter. The other is a register choice bound to EqualizeReg that branches to a
 * submenu of registers D1 to D6. The submenu class below points its one-of-N list at the same
 * EqualizeReg parameter, so the key and the submenu change one value.
 */
using System.Resources;
using Keysight.SA.Data;
using Agilent.SA.UI.VSA.Common;
using Agilent.SA.Measurements.VSA;
using Agilent.SA.AppCommon;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Application;
using Agilent.SA.Types;

namespace Agilent.SA.GPVSA
{
    public class FixedEqPanel : VsaPanelBase
    {
        IOneOfNMenuSoftKeyInfo _mode;
        IOneOfNMenuSoftKeyInfo _reg;

        public FixedEqPanel(IDataDictionary data)
            : base(data)
        { }

        protected override void InitializePanel()
        {
            base.InitializePanel();

            ResourceManager res = ResourceMgr;

            HelpContext = 25883;

            //==========================================================================
            //	Espec Mode selection
            //==========================================================================
            _mode.ButtonStyle = OneOfNBranchStyle.ActionControlled;
            // Off, normal and inverted are the three values the mode key can set.
            _mode.Add(FixedEQMode.FixedEQModeOff, ResString(res, "FixedEQMode_Off"));
            _mode.Add(FixedEQMode.FixedEQModeNormal, ResString(res, "FixedEQMode_Normal"));
            _mode.Add(FixedEQMode.FixedEQModeInverted, ResString(res, "FixedEQMode_Invert"));

            _mode.Param = _dataDictionary[NameStringNewMeas.FixedEQMode] as IEnumParameter;
            _mode.HelpContext = 25788;
            this.Add(_mode);

            //==========================================================================
            //	Espec Reg selection
            //==========================================================================
            _reg.ButtonStyle = OneOfNBranchStyle.Controlled;
            // typeof resolves to the RegisterNameOneOfNMenuPanelInfo declared in this namespace,
            // not to the imported base class of the same name. The key, the resources and the
            // measurement are passed as activation arguments.
            _reg.BranchContext = new SoftPanelActivationInfo(typeof(RegisterNameOneOfNMenuPanelInfo), _reg, res, Measurement);

            _reg.Param = _dataDictionary[NameStringMeas.EqualizeReg] as IParameter;
            // Adds one member per name, D1 through D6, using the RegisterNum enum type.
            AddOneOfNMembers(typeof(RegisterNum), new string[] { "D1", "D2", "D3", "D4", "D5", "D6" }, _reg, res);
            _reg.HelpContext = 25789;
            this.Add(_reg);
        }

        protected override ResourceManager ResourceMgr
        {
            // A new manager over ModeSetupPanel's resources is built on each access, so the
            // FixedEQMode label strings must exist there.
            get { return new ResourceManager(typeof(ModeSetupPanel)); }
        }
    }

    /// <summary>
    /// The base class is named in full because the bare name would resolve to this class itself.
    /// </summary>
    internal class RegisterNameOneOfNMenuPanelInfo : Agilent.SA.UI.VSA.Common.RegisterNameOneOfNMenuPanelInfo
    {
        public RegisterNameOneOfNMenuPanelInfo(IDataDictionary data, object[] args)
            : base(data, args)
        { }

        protected override IParameter OneOfNParameter
        {
            // This is the same parameter as _reg.Param, so a pick in the submenu updates the value
            // the key shows.
            get { return _dataDictionary[NameStringMeas.EqualizeReg] as IParameter; }
        }
    }
}
