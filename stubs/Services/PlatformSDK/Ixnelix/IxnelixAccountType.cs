// Stand-in for the platform SDK's account type under its renamed namespace
// (Ixnelix.IxnelixAccountType). Ixnelix is the renamed copy of the same SDK, so this is the same value
// as Funplus.FunplusAccountType and converts to and from it implicitly (the game passes one where the
// other is declared).
using Funplus;

namespace Ixnelix
{
    public struct IxnelixAccountType
    {
        private readonly FunplusAccountType _value;

        private IxnelixAccountType(FunplusAccountType value)
        {
            _value = value;
        }

        public static implicit operator IxnelixAccountType(FunplusAccountType value)
        {
            return new IxnelixAccountType(value);
        }

        public static implicit operator FunplusAccountType(IxnelixAccountType value)
        {
            return value._value;
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
