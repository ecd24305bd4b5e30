/*
 * Defines a composite that reports itself as repeated and can flatten its contents, plus a closure
 * that hides entities. GbRepeated.explode walks the children, recursing into composite ones and
 * copying leaf ones into one flat list. EntityHider.value sets isHidden on each entity passed in,
 * except for four parametric types.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

using Dramelia;
using Dramelia.StPL;

namespace Dramelia
{
    [DefaultMember("Item")]
    public class GbRepeated : GbLinkedComposite
    {
        public GbRepeated Duplicate()
        {
            return (GbRepeated)Clone();
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the copy and the original share any referenced
        /// child objects.
        /// </summary>
        public GbRepeated clone()
        {
            return (GbRepeated)MemberwiseClone();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isRepeated()
        {
            return true;
        }

        public override ObjectType objectType
        {
            get
            {
                return ObjectType.Repeated;
            }
        }

        /// <summary>
        /// Children are visited in enumeration order. A composite child adds its own exploded list,
        /// and a leaf adds its copy. For example, children [a, C] where C explodes to [b, c] give
        /// [copy of a, b, c].
        /// </summary>
        public override List<GbObject> explode()
        {
            System.Collections.Generic.IEnumerator<GbObject> enumerator = GetEnumerator();
            List<GbObject> list = new List<GbObject>();
            try
            {
                while (enumerator.MoveNext())
                {
                    GbObject variable = enumerator.Current;
                    if (variable.isComposite())
                    {
                        List<GbObject> list2 = variable.explode();
                        if (list2 != null)
                        {
                            foreach (GbObject obj3 in list2)
                            {
                                list.Add(obj3);
                            }
                        }
                    }
                    else
                    {
                        list.Add(variable.copy());
                    }
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    enumerator.Dispose();
                }
            }
            // An empty result comes back as null, not as an empty list, so callers must check for
            // null.
            return (list.Count == 0) ? null : list;
        }
    }
}

internal class EntityHider : IBlockClosure
{
    /// <summary>
    /// A null argument is ignored. Any other argument is cast to GbEntity, so a non-entity throws.
    /// The return value is always null.
    /// </summary>
    public virtual object value(object argument)
    {
        if (argument != null)
        {
            ParametricType pt = ((GbEntity)argument).parametricType;
            // Null, FrontPoly, Pic and Pattern entities are left visible. Every other parametric
            // type falls through to hiding.
            switch (pt)
            {
                case ParametricType.Null:
                    return null;

                case ParametricType.FrontPoly:
                    return null;

                case ParametricType.Pic:
                    return null;

                case ParametricType.Pattern:
                    return null;
            }
            ((GbObject)argument).isHidden = true;
        }
        return null;
    }
}
