// Stand-in for Anti-Cheat Toolkit's obscured types: the value is kept as it is (not masked in
// memory) and converts to and from the plain type as the callers use it.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        readonly int value;

        ObscuredInt(int value)
        {
            this.value = value;
        }

        /// <summary>
        /// Sets the key new values are masked with; the stand-in keeps values unmasked.
        /// </summary>
        public static void SetNewCryptoKey(int newKey)
        {
        }

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
        public static implicit operator int(ObscuredInt value) => value.value;

        public override string ToString() => value.ToString();
        public override bool Equals(object obj) => obj is ObscuredInt o ? o.value == value : obj is int i && i == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public struct ObscuredFloat
    {
        readonly float value;

        ObscuredFloat(float value)
        {
            this.value = value;
        }

        public static void SetNewCryptoKey(int newKey)
        {
        }

        public static implicit operator ObscuredFloat(float value) => new ObscuredFloat(value);
        public static implicit operator float(ObscuredFloat value) => value.value;

        public override string ToString() => value.ToString();
        public override bool Equals(object obj) => obj is ObscuredFloat o ? o.value.Equals(value) : obj is float f && f.Equals(value);
        public override int GetHashCode() => value.GetHashCode();
    }

    public sealed class ObscuredString
    {
        readonly string value;

        ObscuredString(string value)
        {
            this.value = value;
        }

        public static void SetNewCryptoKey(string newKey)
        {
        }

        public static implicit operator ObscuredString(string value) => value == null ? null : new ObscuredString(value);
        public static implicit operator string(ObscuredString value) => value?.value;

        public override string ToString() => value;
        public override bool Equals(object obj) => obj is ObscuredString o ? o.value == value : obj is string s && s == value;
        public override int GetHashCode() => value.GetHashCode();
    }
}
