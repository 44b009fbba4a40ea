/*
 * Checks the entity I/O plumbing beneath the entities. Outputs parsed from map keys run through
 * the event queue with their delays, and variant_t copies values between field types and parses
 * numbers the same way whatever the current culture.
 */
using System.Globalization;
using S2U;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class EntityIOTests
    {
        [Fact]
        public void MapKeysBuildEntitiesWhoseOutputsRunThroughTheEventQueue()
        {
            World.New();
            // The chain runs from logic_auto to relay to counter, and only the last link is
            // delayed, by 0.5 s, adding 5.
            World.Load<CBaseEntity>("classname", "logic_auto", "spawnflags", "0", "hammerid", "1", "OnMapSpawn", "relay,Trigger,,0,-1");
            World.Load<CBaseEntity>("classname", "logic_relay", "targetname", "relay", "hammerid", "2", "OnTrigger", "counter,Add,5,0.5,-1");
            var counter = World.Load<math_counter>("classname", "math_counter", "targetname", "counter", "startvalue", "2", "max", "100", "hammerid", "3");

            Engine.Run(0.5f);
            // At 0.5 s the Add is still queued, so OutValue holds the start value 2. By 1 s it
            // reads 2 + 5 = 7.
            Assert.Equal(2f, (float)World.Field<SourceOutput>(counter, "m_OutValue").Get());
            Engine.Run(0.5f);
            Assert.Equal(7f, (float)World.Field<SourceOutput>(counter, "m_OutValue").Get());
        }

        [Fact]
        public void VariantsHandOnVectorsAndReadDotDecimalsUnderAnyLocale()
        {
            var vector = new variant_t();
            vector.SetVector3D(new Vector3(1, 2, 3));
            var copy = new variant_t();
            copy.Set(SourceFieldTypes.FIELD_VECTOR, vector);
            Assert.Equal((object)new Vector3(1, 2, 3), vector.GetValueObject());
            Assert.Equal(new Vector3(1, 2, 3), copy.Vector3D);
            var yes = new variant_t();
            yes.SetBool(true);
            copy.Set(SourceFieldTypes.FIELD_BOOLEAN, yes);
            Assert.True(copy.Bool);

            // Switches to a culture with comma decimals and dot grouping. The finally restores the
            // previous culture for whatever runs next.
            CultureInfo before = CultureInfo.CurrentCulture;
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo.CurrentCulture = comma;
            try
            {
                var text = new variant_t();
                text.SetString("1.5");
                Assert.True(text.ConvertVal(SourceFieldTypes.FIELD_FLOAT));
                Assert.Equal(1.5f, text.Float);
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }
    }
}
