/*
 * Exposes an output port's super-port settings and read-only name to the grid, with every setter
 * writing straight to the port. Unlike InPortWrapper, it keeps the base property list unchanged.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace SoltaNor.WinApp.PropertyWrapper
{
    using SoltaNor.Core;
    using SoltaNor.Model;

    class OutPortWrapper : AbstractWrapper
    {
        private readonly OutPort oP;

        public OutPortWrapper(OutPort oP)
        {
            this.oP = oP; 
        }

        [DNCategory(DNCategoryTyp.SuperPort)]
        [System.ComponentModel.DefaultValue(false)]
        public bool IsSuperPort
        {
            get { return oP.IsSuperPort; }
            set { oP.IsSuperPort = value; }
        }

        /// <summary>
        /// The grid name SuperId maps to the port member SuperName; its default is "port".
        /// </summary>
        [DNCategory(DNCategoryTyp.SuperPort)]
        [System.ComponentModel.DefaultValue("port")]
        public string SuperId
        {
            get { return oP.SuperName; }
            set { oP.SuperName = value; }
        }

        [DNCategory(DNCategoryTyp.SuperPort)]
        [System.ComponentModel.DefaultValue(0)]
        public int SuperSortIndex
        {
            get { return oP.SuperSortIndex; }
            set { oP.SuperSortIndex = value; }
        }

        /// <summary>
        /// Has no setter, so the name is read-only.
        /// </summary>
        [DNCategory(DNCategoryTyp.Info)]
        public string Name
        {
            get { return oP.Name; }
        }

    }
}
