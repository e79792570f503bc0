/*
 * Base control that pairs a TypeSelector with a drop-down of member captions. Choosing a type sets
 * Type, which rebuilds the list through the subclass's GetMembers. Choosing a caption maps it back
 * to the first member with that caption and sets Member, which raises MemberSelected. The
 * constructor, event, field and property selectors expose a typed Member and re-raise
 * MemberSelected as their own event. The event, field and property selectors also rebuild the list
 * whenever one of their filter flags is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SoltaNor.Ext.Objects
{
    /// <summary>
    /// A type selector with a list of the members of the selected type, as
    /// <see cref="MethodSelector"/> has for methods. Subclasses name the members offered.
    /// </summary>
    public abstract class MemberSelector : UserControl
    {
        private readonly TypeSelector typeSelector = new TypeSelector();
        private readonly Label lblMember = new Label();
        private readonly ComboBox cmbMember = new ComboBox();
        /// <summary>
        /// Holds the same members as the combo items and in the same order, sorted by caption; the
        /// caption is the key that links the two.
        /// </summary>
        private readonly List<MemberInfo> members = new List<MemberInfo>();
        private Type type;
        private MemberInfo member;
        /// <summary>
        /// Setting typeSelector.Type or cmbMember.SelectedItem inside the Member setter can raise
        /// events that call back into Member. This flag makes those nested sets return at once.
        /// </summary>
        private bool isSettingMember;

        protected MemberSelector(string memberLabel)
        {
            typeSelector.Dock = DockStyle.Top;
            typeSelector.Size = new Size(200, 120);
            typeSelector.TypeSelected += (s, e) => Type = typeSelector.Type;
            lblMember.AutoSize = true;
            lblMember.Enabled = false;
            lblMember.Location = new Point(0, 120);
            lblMember.Text = memberLabel;
            cmbMember.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            cmbMember.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbMember.Enabled = false;
            cmbMember.Location = new Point(3, 136);
            cmbMember.Size = new Size(194, 21);
            cmbMember.SelectedIndexChanged += cmbMember_SelectedIndexChanged;
            Controls.Add(typeSelector);
            Controls.Add(cmbMember);
            Controls.Add(lblMember);
            MinimumSize = new Size(80, 160);
            Size = new Size(200, 160);
        }

        /// <summary>Raised when the selected member changes.</summary>
        protected event EventHandler MemberSelected;

        /// <summary>The members of <paramref name="t"/> that can be selected.</summary>
        protected abstract IEnumerable<MemberInfo> GetMembers(Type t);

        protected virtual string GetCaption(MemberInfo mi)
        {
            return ClrTools.GetMemberCaption(mi, false);
        }

        public Type Type
        {
            get { return type; }
            set
            {
                // An unchanged type returns early, so the list is not rebuilt and the current
                // selection stays.
                if (type == value)
                    return;
                type = value;
                InitMembers();
                lblMember.Enabled = cmbMember.Enabled = type != null;
            }
        }

        protected MemberInfo Member
        {
            get { return member; }
            set
            {
                if (member == value || isSettingMember)
                    return;
                isSettingMember = true;
                try
                {
                    member = value;
                    if (member != null)
                    {
                        // Assigning ReflectedType here may raise TypeSelected; the list is then
                        // rebuilt for that type before its caption is selected on the next line.
                        typeSelector.Type = member.ReflectedType;
                        cmbMember.SelectedItem = GetCaption(member);
                    }
                    else
                        cmbMember.SelectedIndex = -1;
                    // Raised both for a new member and for null, after the combo shows the change.
                    // The finally block resets the flag even if a handler throws.
                    MemberSelected?.Invoke(this, EventArgs.Empty);
                }
                finally
                {
                    isSettingMember = false;
                }
            }
        }

        /// <summary>Lists the members again, after the filter of a subclass changed.</summary>
        protected void InitMembers()
        {
            members.Clear();
            if (type != null)
                members.AddRange(GetMembers(type).Distinct().OrderBy(GetCaption));
            cmbMember.Items.Clear();
            members.ForEach(m => cmbMember.Items.Add(GetCaption(m)));
            // A selection that the new type or filter no longer offers is cleared through Member,
            // which also raises MemberSelected.
            if (member != null && !members.Contains(member))
                Member = null;
            // Clearing the items lost the combo's selection, so the kept member's caption is
            // selected again. The resulting Member set carries the same value and returns.
            if (member != null)
                cmbMember.SelectedItem = GetCaption(member);
        }

        private void cmbMember_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When SelectedIndex is -1, SelectedItem is null and nothing matches. Clearing the
            // combo therefore never clears Member by itself.
            MemberInfo mi = members.FirstOrDefault(m => GetCaption(m).Equals(cmbMember.SelectedItem));
            if (mi != null)
                Member = mi;
        }
    }

    public class ConstructorSelector : MemberSelector
    {
        /// <summary>
        /// MemberSelected is protected, so each subclass re-raises it under a public event with
        /// itself as the sender.
        /// </summary>
        public ConstructorSelector() : base("Constructor:") { MemberSelected += (s, e) => ConstructorSelected?.Invoke(this, e); }

        public event EventHandler ConstructorSelected;

        public ConstructorInfo Constructor
        {
            get { return (ConstructorInfo)Member; }
            set { Member = value; }
        }

        protected override IEnumerable<MemberInfo> GetMembers(Type t)
        {
            return ClrTools.GetConstructors(t);
        }
    }

    public class EventSelector : MemberSelector
    {
        private bool showStaticEvents;

        public EventSelector() : base("Event:") { MemberSelected += (s, e) => EventSelected?.Invoke(this, e); }

        public event EventHandler EventSelected;

        public EventInfo Event
        {
            get { return (EventInfo)Member; }
            set { Member = value; }
        }

        /// <summary>Offers the static events instead of the instance events.</summary>
        public bool ShowStaticEvents
        {
            get { return showStaticEvents; }
            // Every set rebuilds the list immediately, even when the value is unchanged, and a
            // selected event missing from the new list is cleared.
            set { showStaticEvents = value; InitMembers(); }
        }

        protected override IEnumerable<MemberInfo> GetMembers(Type t)
        {
            return ClrTools.GetEvents(t, showStaticEvents);
        }
    }

    /// <summary>
    /// A member selector that offers static or instance members, all or only the writeable ones.
    /// </summary>
    public abstract class AccessMemberSelector : MemberSelector
    {
        private bool mustBeStatic;
        private bool writeable;

        protected AccessMemberSelector(string memberLabel) : base(memberLabel) { }

        public bool MustBeStatic
        {
            get { return mustBeStatic; }
            // Same rebuild-on-set as ShowStaticEvents, so a selected member the new flag excludes
            // is dropped at once.
            set { mustBeStatic = value; InitMembers(); }
        }

        /// <summary>Offers only members that can be written.</summary>
        public bool Writeable
        {
            get { return writeable; }
            set { writeable = value; InitMembers(); }
        }
    }

    public class FieldSelector : AccessMemberSelector
    {
        public FieldSelector() : base("Field:") { MemberSelected += (s, e) => FieldSelected?.Invoke(this, e); }

        public event EventHandler FieldSelected;

        public FieldInfo Field
        {
            get { return (FieldInfo)Member; }
            set { Member = value; }
        }

        protected override IEnumerable<MemberInfo> GetMembers(Type t)
        {
            // GetMembers runs only from InitMembers while a type is set, so t is never null here.
            return ClrTools.GetFields(t, MustBeStatic, Writeable);
        }
    }

    public class PropertySelector : AccessMemberSelector
    {
        public PropertySelector() : base("Property:") { MemberSelected += (s, e) => PropertySelected?.Invoke(this, e); }

        public event EventHandler PropertySelected;

        public PropertyInfo Property
        {
            get { return (PropertyInfo)Member; }
            set { Member = value; }
        }

        protected override IEnumerable<MemberInfo> GetMembers(Type t)
        {
            return ClrTools.GetProperties(t, MustBeStatic, Writeable);
        }
    }
}
