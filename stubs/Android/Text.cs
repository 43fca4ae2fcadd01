// Stand-in for Mono.Android's Android.Text, Android.Text.Method and Android.Views.InputMethods:
// input types, key listeners that keep the characters they accept, IME actions.
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        NumberFlagDecimal = 0x2000,
        TextFlagNoSuggestions = 0x80000,
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener
    {
    }

    /// <summary>Accepts any text key.</summary>
    public class TextKeyListener : Java.Lang.Object, IKeyListener
    {
        public static TextKeyListener Instance { get; } = new TextKeyListener();
    }

    public class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        DigitsKeyListener(string accepted) { Accepted = accepted; }

        /// <summary>The characters the listener lets through.</summary>
        public string Accepted { get; }

        public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener(accepted);
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }
}
