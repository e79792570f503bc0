/*
 * Connects the sliders and invert toggle to the input ports of a photo transfer function node and
 * re-runs the node on edits. BindToNode must run first, since both handlers use the node it
 * stores.
 */
using System;
using System.Windows.Forms;
using SoltaNor.Core;

namespace SoltaNor.Lib.Imaging.Levels
{
    public partial class PhotoTransferFunctionControl : UserControl
    {
        public PhotoTransferFunctionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set only by BindToNode; null until then.
        /// </summary>
        private NPhotoTransferFunction node;

        public void BindToNode(NPhotoTransferFunction transferNode)
        {
            this.node = transferNode;
            // Each control takes the port with the matching key; a port that is not an InPort
            // makes the cast throw.
            this.npcGamma.Port = (InPort)transferNode["gamma"];
            this.npcIntensity.Port = (InPort)transferNode["intensity"];
            this.npcBrightness.Port = (InPort)transferNode["brightness"];
            this.npcContrast.Port = (InPort)transferNode["contrast"];
            this.npcWhite.Port = (InPort)transferNode["white"];
            this.npcHigh.Port = (InPort)transferNode["high"];
            this.npcMid.Port = (InPort)transferNode["mid"];
            this.npcLow.Port = (InPort)transferNode["low"];
            this.npcBlack.Port = (InPort)transferNode["black"];
            this.bpcInvert.Port = (InPort)transferNode["invert"];
        }

        private void ParameterValueChanged(object sender, EventArgs e)
        {
            // The checkbox starts checked, so by default every value change activates the node at
            // once.
            if(this.chkAutoUpdate.Checked)
                this.node.Activate();
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            this.node.Activate();
        }
    }
}
