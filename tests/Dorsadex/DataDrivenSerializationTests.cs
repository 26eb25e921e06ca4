/*
 * Checks the "TypeName:id" text form of references to data-driven objects. Deserializing a
 * reference resolves it back through the type's static All member, either a dictionary field or an
 * IDataDrivenLookup property. It must return the very same instance. The fixture types cover the
 * two accepted kinds of All, a type with no All, and one whose All is a list. Bad text and those
 * last two types raise InvalidOperationException. An unknown id raises KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using Dorsadex.DataDrivens;
using Xunit;

namespace Tests.Dorsadex
{
    public class SerializedGem : DataDriven
    {
        public SerializedGem(string id) : base(id) { }
        /// <summary>
        /// The dictionary is keyed by id, so "ruby" resolves to this single instance.
        /// </summary>
        public static readonly Dictionary<string, SerializedGem> All = new() { ["ruby"] = new SerializedGem("ruby") };
    }

    public class SerializedOre : DataDriven
    {
        public SerializedOre(string id) : base(id) { }
        public static IDataDrivenLookup All { get; } = new Lookup();

        private class Lookup : IDataDrivenLookup
        {
            private readonly SerializedOre _iron = new SerializedOre("iron");
            /// <summary>
            /// The lookup creates iron once, so every Get("iron") returns the same object. Any
            /// other id throws KeyNotFoundException carrying the id.
            /// </summary>
            public DataDriven Get(string id) => id == "iron" ? _iron : throw new KeyNotFoundException(id);
        }
    }

    public class SerializedWithoutAll : DataDriven
    {
        public SerializedWithoutAll(string id) : base(id) { }
    }

    public class SerializedWithListAll : DataDriven
    {
        public SerializedWithListAll(string id) : base(id) { }
        /// <summary>
        /// The test below expects a list-typed All to be rejected.
        /// </summary>
        public static readonly List<SerializedWithListAll> All = new();
    }

    public class DataDrivenSerializationTests
    {
        [Fact]
        public void ReferenceResolvesBackToTheSameInstanceThroughAFieldOrAProperty()
        {
            var gem = SerializedGem.All["ruby"];
            var text = DataDrivenSerialization.Serialize(typeof(SerializedGem), gem.ID);
            Assert.Equal("SerializedGem:ruby", text);
            Assert.Same(gem, DataDrivenSerialization.Deserialize<SerializedGem>(text));

            var ore = SerializedOre.All.Get("iron");
            Assert.Same(ore, DataDrivenSerialization.Deserialize<SerializedOre>(DataDrivenSerialization.Serialize(typeof(SerializedOre), "iron")));
        }

        [Theory]
        [InlineData("SerializedGem")]
        [InlineData("SerializedGem:ruby:red")]
        [InlineData("NoSuchTypeAnywhere:ruby")]
        [InlineData("SerializedWithoutAll:x")]
        [InlineData("SerializedWithListAll:x")]
        public void MalformedOrUnresolvableReferencesAreRejected(string text)
        {
            // Deserializing as the base DataDriven type still rejects every case.
            Assert.Throws<InvalidOperationException>(() => DataDrivenSerialization.Deserialize<DataDriven>(text));
        }

        [Fact]
        public void UnknownIdNamesTheTypeAndTheId()
        {
            // A known type with an unknown id surfaces as KeyNotFoundException, not
            // InvalidOperationException. Its message holds the type name and the quoted id.
            var e = Assert.Throws<KeyNotFoundException>(() => DataDrivenSerialization.Deserialize<SerializedOre>("SerializedOre:gold"));
            Assert.Contains("SerializedOre", e.Message);
            Assert.Contains("'gold'", e.Message);
        }
    }
}
