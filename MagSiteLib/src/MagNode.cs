/*
 * A read-only tree node with a type, a value and child nodes; the children are copied into an
 * array, and the two-argument constructor uses an empty value.
 */
using System;
using System.Collections;

namespace MagSiteLib
{
	public class MagNode
	{
		public readonly EMagNodeType Type;
		public readonly MagNode[] Children;
		public readonly string Value;

		public MagNode(EMagNodeType type, ArrayList children, string nodeValue)
		{
			this.Type = type;
			this.Children = (MagNode[])children.ToArray(typeof(MagNode));
			this.Value = nodeValue;
		}

		public MagNode(EMagNodeType type, ArrayList children)
			: this(type, children, String.Empty)
		{
		}
	}
}
