using System;

namespace Dramelia
{
    // 照明器具: 光源 (GbLight) が位置と強さを受け取るモデル内の図形群
    public class GbIlluminant : GbLinkedComposite
    {
        public new GbIlluminant copy() { return (GbIlluminant)Clone(); }
        public new GbIlluminant clone() { return (GbIlluminant)MemberwiseClone(); }

        public GbIlluminant()
        {
        }

        public GbIlluminant(string name) : base(name)
        {
        }

        public override bool isIlluminant() { return true; }

        // The fixture uses its light, so purging the light list keeps lights placed in the drawing.
        public override bool isUsed(GbObjectID id)
        {
            GbLight l = light;
            return base.isUsed(id) || (l != null && ReferenceEquals(l.m_objectID, id));
        }

        public override ObjectType objectType { get { return ObjectType.Illuminant; } }

        // The light of the model's light list that is attached to this fixture.
        public GbLight light
        {
            get
            {
                GbModel md = model;
                if (md == null || md.lightList == null)
                    return null;
                foreach (GbObject o in md.lightList)
                {
                    GbLight l = o as GbLight;
                    if (l != null && ReferenceEquals(l.illuminant, this))
                        return l;
                }
                return null;
            }
        }

        // How much the joints above the fixture scale it: the mean length of the joint matrix
        // axes, 1 without joints. The light's intensity is multiplied by it.
        public double computeJointLightFactor()
        {
            Ge3dMatrix m = getJointMatrix(null);
            if (m == null)
                return 1.0;
            return (m.u.length() + m.v.length() + m.w.length()) / 3.0;
        }
    }
}
