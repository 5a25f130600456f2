/*
 * Checks that ResMgr returns the same object for repeated loads, keeps failed loads out of resDic
 * so they can be retried, and caches sprite sources under their first argument.
 */
using DordaTra.LCC.Res;
using UnityEngine;
using Xunit;

namespace DordaTra.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void ResMgrCachesLoadsAndRetriesFailedOnes()
        {
            var res = ResMgr.Instance ?? new GameObject("res").AddComponent<ResMgr>();
            var girl = res.Load<GameObject>("prefabs/girl");
            Assert.NotNull(girl);
            Assert.Same(girl, res.Load<GameObject>("prefabs/girl"));
            Assert.Null(res.Load<GameObject>("prefabs/nothing"));
            // The failed path stays out of the cache, so a later load of it tries again.
            Assert.False(res.resDic.ContainsKey("prefabs/nothing"));

            var sprite = res.LoadSprite("main", "ok_msg_bg");
            Assert.Equal("ok_msg_bg", sprite.name);
            // The cache key is the first argument, "main", not the sprite name.
            Assert.True(res.resDic.ContainsKey("main"));
            Assert.Null(res.LoadSprite("nothing", "ok_msg_bg"));
        }
    }
}
