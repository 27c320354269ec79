using Jalnetia.Input;

namespace Jalnetia
{
    /// <summary>
    /// A key with the accelerator keys held with it, as MouseCombination is a button with its
    /// modifiers.
    /// </summary>
    public class KeyCombination
    {
        public KeyCombination(AcceleratorKeys someAcceleratorKeys, KeyConstant aKeyConstant)
        {
            myAcceleratorKeys = someAcceleratorKeys;
            myKeyConstant = aKeyConstant;
        }

        public AcceleratorKeys myAcceleratorKeys;

        public KeyConstant myKeyConstant;
    }
}
