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
            World.Load<CBaseEntity>("classname", "logic_auto", "spawnflags", "0", "hammerid", "1", "OnMapSpawn", "relay,Trigger,,0,-1");
            World.Load<CBaseEntity>("classname", "logic_relay", "targetname", "relay", "hammerid", "2", "OnTrigger", "counter,Add,5,0.5,-1");
            var counter = World.Load<math_counter>("classname", "math_counter", "targetname", "counter", "startvalue", "2", "max", "100", "hammerid", "3");

            Engine.Run(0.5f);
            Assert.Equal(2f, (float)World.Field<SourceOutput>(counter, "m_OutValue").Get());
            Engine.Run(0.5f);
            Assert.Equal(7f, (float)World.Field<SourceOutput>(counter, "m_OutValue").Get());
        }
    }
}
