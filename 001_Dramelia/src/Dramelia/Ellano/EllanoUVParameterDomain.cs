/*
 * Pairs two EllanoParameterDomain objects, one for the u direction and one for the v direction. It
 * stores them and exposes them as-is, with no check or copying, and either one can be replaced
 * later through its property.
 */
namespace Dramelia.Ellano
{
    public class EllanoUVParameterDomain
    {
        EllanoParameterDomain _u;
        EllanoParameterDomain _v;

        public EllanoUVParameterDomain(EllanoParameterDomain u, EllanoParameterDomain v)
        {
            _u = u;
            _v = v;
        }
        private EllanoUVParameterDomain()
        {

        }

        public EllanoParameterDomain uDomain
        {
            get { return _u; }
            set { _u = value; }
        }

        public EllanoParameterDomain vDomain
        {
            get { return _v; }
            set { _v = value; }
        }

    }
}
