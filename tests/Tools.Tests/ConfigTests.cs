using System;
using PrireFen.Tools.Config;
using PrireFen.Tools.General;
using Xunit;

namespace Tools.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void T3_ValuesUnderMultiPartKeysComeBackTypedAndMissingOnesGiveTheirDefault()
        {
            ConfigHelper config = ConfigHelper.Config;
            config["T3", "LIMITS", "MAX"] = "42";
            config["T3", "LIMITS", "RATE"] = 1.5;
            config["T3", "LIMITS", "ON"] = "True";
            config["T3", "LIMITS", "START"] = "2007-03-05";

            Assert.Equal(42, config.GetInt(0, "T3", "LIMITS", "MAX"));
            Assert.Equal(1.5, config.GetDouble(0, "T3", "LIMITS", "RATE"));
            Assert.True(config.GetBool(false, "T3", "LIMITS", "ON"));
            Assert.Equal(new DateTime(2007, 3, 5), config.GetDateTime(DateTime.MinValue, "T3", "LIMITS", "START"));
            Assert.Equal("42", config.GetString("", "T3", "LIMITS", "MAX"));

            // A missing value gives the default and stores it; so does one that does not convert.
            Assert.Equal(7, config.GetInt(7, "T3", "LIMITS", "MISSING"));
            Assert.Equal(7, config["T3", "LIMITS", "MISSING"]);
            Assert.Equal(9, config.GetInt(9, "T3", "LIMITS", "ON"));
            Assert.Equal(9, config.GetInt(0, "T3", "LIMITS", "ON"));
            // The parts of a key stay apart: "LIMITS"+"MAX" is not "LIMITSMAX" or a shorter key.
            Assert.Null(config["T3", "LIMITSMAX"]);
            Assert.Null(config["T3", "LIMITS"]);
        }

        [Fact]
        public void KeyMapGivesOneIdPerKeyAndForgetsRemovedOnes()
        {
            var map = new Key2ValueMap(10);
            int single = map.AddValue("a", 1);
            // A one-part list is the same key as the single key.
            Assert.Equal(single, map.AddValue(new[] { "a" }, 2));
            Assert.Equal(2, map.GetValue("a"));
            int ab_c = map.AddValue(new[] { "ab", "c" }, "x");
            int a_bc = map.AddValue(new[] { "a", "bc" }, "y");
            Assert.NotEqual(ab_c, a_bc);
            Assert.Equal("x", map.GetValue(new[] { "ab", "c" }));

            Assert.Equal(a_bc, map.RemoveValue(new[] { "a", "bc" }));
            Assert.Null(map.GetValue(new[] { "a", "bc" }));
            Assert.Equal(-1, map.RemoveValue(new[] { "a", "bc" }));
            // A key added again gets a new id.
            Assert.NotEqual(a_bc, map.AddValue(new[] { "a", "bc" }, "z"));

            map.Clear();
            Assert.Null(map.GetValue("a"));
            map.Dispose();
            map.Dispose();
        }
    }
}
