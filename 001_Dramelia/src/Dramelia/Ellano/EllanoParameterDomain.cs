/*
 * Holds one parameter direction's flags (whether it is finite and whether it is periodic) together
 * with an EllanoParameterSection. Both constructors only store values, and every property reads or
 * writes its backing field directly. Nothing here checks whether the flags agree with the section.
 */
namespace Dramelia.Ellano
{
    public class EllanoParameterDomain
    {
        bool _finite;
        bool _periodic;
        EllanoParameterSection _section;

        /// <summary>
        /// The U1 marshalling attributes carry each bool as a single byte when it crosses interop,
        /// not as the default four-byte Win32 BOOL; the property accessors below use the same
        /// attributes.
        /// </summary>
        public EllanoParameterDomain(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool finite,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool periodic,
            EllanoParameterSection p)
        {
            _finite = finite;
            _periodic = periodic;
            _section = p;
        }

        /// <summary>
        /// The parameterless form gives a finite, non-periodic domain, and the section field keeps
        /// its default value.
        /// </summary>
        public EllanoParameterDomain()
        {
            _finite = true;
            _periodic = false;
        }

        public bool finite
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get { return _finite; }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set { _finite = value; }
        }
        public bool periodic
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get { return _periodic; }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set { _periodic = value; }
        }

        public EllanoParameterSection section
        {
            get { return _section; }
            set { _section = value; }
        }

    }
}
