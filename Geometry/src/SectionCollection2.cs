/*
 * Holds a list of MarkupNode children for one owner node, and every add sets the new node's parent
 * to that owner. The name indexer returns the first node with a matching name. If there is none,
 * it appends a new one, which is an Attribute when this list is the owner's attribute list and an
 * Element otherwise. The integer indexer returns a new, unattached node when the index is past the
 * end.
 */
using System.Collections;

namespace Geometry
{
	public partial class SectionCollection2 : CollectionBase
	{
		private MarkupNode owner;

		public SectionCollection2(MarkupNode owner)
		{
			this.owner = owner;
		}

		public MarkupNode this[int index]
		{
			get
			{
				if (index < List.Count)
				{
					return (MarkupNode)List[index];
				}
				return new MarkupNode();
			}
		}

		public MarkupNode this[string name]
		{
			get
			{
				foreach (MarkupNode node in this)
				{
					if (PolylineVisual3D.StringEquals(node.GetName(), name, 332, 294))
					{
						return node;
					}
				}
				// A reference check decides the kind, so only the owner's own attribute list
				// creates Attribute nodes.
				if (this == owner.GetAttributes())
				{
					return AddNamed(name, SectionKind.Attribute);
				}
				return AddNamed(name, SectionKind.Element);
			}
		}

		public MarkupNode Add(MarkupNode node)
		{
			node.SetParent(owner);
			List.Add(node);
			return node;
		}

		public MarkupNode AddNamed(string name, SectionKind kind)
		{
			MarkupNode node = new MarkupNode(name, kind);
			node.SetParent(owner);
			List.Add(node);
			return node;
		}

		public MarkupNode AddOfKind(SectionKind kind)
		{
			MarkupNode node = new MarkupNode(kind);
			node.SetParent(owner);
			List.Add(node);
			return node;
		}

		public bool Contains(string name)
		{
			foreach (MarkupNode node in this)
			{
				if (PolylineVisual3D.StringEquals(node.GetName(), name, 93, 55))
				{
					return true;
				}
			}
			return false;
		}
	}
}
