/*
 * Holds a tree model for node help content: group nodes hold children that are either further
 * groups or type-node leaves, and each leaf reads the NodeInfoAttribute of its node type on
 * demand. The constructor stores the node factory and immediately reads its node IDs grouped by
 * name. Group names are split on '/' into path elements so that their nesting depth can be
 * compared with a tree level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SoltaNor.Core;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp
{
    internal class HelpContentWriter
    {
        private readonly NodeFactory nodeFactory;

        public HelpContentWriter(NodeFactory nodeFactory)
        {
            this.nodeFactory = nodeFactory;
            BuildTree();
        }

        private void BuildTree()
        {
            var groups = nodeFactory.NodeIDsByGroup;
            var root = new GroupNode(null, "root", "root");
            foreach (var group in groups)
            {
            }

        }

        private void BuildTreeStep(GroupNode root, IDictionary<string, List<Type>> groups, int level)
        {
            foreach (var group in groups)
            {
                var grpName = group.Key;
                var grpNames = GetPathElements(grpName);
                if (grpNames.Length >= level && grpNames.Length == level)
                {
                    var types = group.Value;
                }
            }
        }

        #region Helper
        /// <summary>
        /// IsLeaf lets code tell the two node kinds apart without type tests, as GroupNode.Contains
        /// does before its cast.
        /// </summary>
        private abstract class TreeNode
        {
            public abstract bool IsLeaf { get; }

        }

        /// <summary>
        /// Enumerating a group yields its direct children in insertion order; Parent is null only
        /// for a root.
        /// </summary>
        private class GroupNode : TreeNode, IEnumerable<TreeNode>
        {
            public GroupNode Parent { get; private set; }
            public string FullName { get; private set; }
            public string Name { get; private set; }

            readonly List<TreeNode> childs = new List<TreeNode>();

            public GroupNode(GroupNode parent, string fullName, string name)
            {
                this.Parent = parent;
                this.FullName = fullName;
                this.Name = name;
            }

            public override bool IsLeaf { get { return false; } }

            public void AddChild(TreeNode treeNode)
            {
                childs.Add(treeNode);
            }

            public int ChildCount { get { return childs.Count; } }

            /// <summary>
            /// Compares only the short Name of direct child groups, ordinally and case-sensitively;
            /// leaves are skipped and deeper descendants are not searched.
            /// </summary>
            public bool Contains(string groupName)
            {
                foreach (var child in childs)
                {
                    if (!child.IsLeaf)
                    {
                        var grpNode = (GroupNode)child;
                        if (grpNode.Name.Equals(groupName)) return true;
                    }
                }
                return false;
            }

            public IEnumerator<TreeNode> GetEnumerator()
            {
                return childs.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return childs.GetEnumerator();
            }
        }

        private class TypeNode : TreeNode
        {
            public GroupNode Parent { get; private set; }
            public Type NodeType { get; private set; }

            /// <summary>
            /// Evaluated anew on each access rather than cached.
            /// </summary>
            public NodeInfoAttribute NodeTypeInfo
            {
                get { return NodeInfoAttribute.FromNode(NodeType); }
            }

            public TypeNode(GroupNode parent, Type nodeType)
            {
                this.Parent = parent;
                this.NodeType = nodeType;
            }

            public override bool IsLeaf { get { return true; } }
        }

        #region Help
        /// <summary>
        /// Example: "Math/Basic" gives ["Math", "Basic"], a depth of 2; a name without '/' gives a
        /// single element.
        /// </summary>
        private string[] GetPathElements(string groupName)
        {
            return groupName.Split('/');
        }
        #endregion
        #endregion
    }
}
