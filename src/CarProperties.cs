using System;
using System.IO;

/// <summary>
/// A car's driving properties.
/// </summary>
public static class CarProperties
{
    /// <summary>
    /// The seven driving values of a car: its base or top values, or the values after its
    /// upgrades. They travel to the server and other players as bytes.
    /// </summary>
    [Serializable]
    public class Values
    {
        public float normalMaxSpeed;
        public float boostMaxSpeed;
        public float acceleration;
        public float turnSpeed;
        public float normalfriction;
        public float boostPerSecond;
        public float offroad;

        /// <summary>
        /// The seven values as little-endian floats, in field order.
        /// </summary>
        public byte[] Serialize()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(normalMaxSpeed);
                    writer.Write(boostMaxSpeed);
                    writer.Write(acceleration);
                    writer.Write(turnSpeed);
                    writer.Write(normalfriction);
                    writer.Write(boostPerSecond);
                    writer.Write(offroad);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads values written by Serialize; fewer than seven floats throws an
        /// EndOfStreamException.
        /// </summary>
        public static Values DeSerialize(byte[] bytes)
        {
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                return new Values
                {
                    normalMaxSpeed = reader.ReadSingle(),
                    boostMaxSpeed = reader.ReadSingle(),
                    acceleration = reader.ReadSingle(),
                    turnSpeed = reader.ReadSingle(),
                    normalfriction = reader.ReadSingle(),
                    boostPerSecond = reader.ReadSingle(),
                    offroad = reader.ReadSingle(),
                };
            }
        }
    }
}
