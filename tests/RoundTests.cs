/*
 * Plays rounds to check how the plug-in reorders extraction points. The host removes the truck's
 * point and covers its ceiling hole, adds one map point, and shuffles the points into an order.
 * Only the current point can then be activated, and the next one unlocks after a cooldown. Clients
 * follow the choice their host publishes in the room. A point started before the order exists, or
 * a destroyed point, hands the round back to the game. ExtractionOrder is also checked directly
 * with a seeded random source.
 */
using System;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace RandomExtractionOrder.Tests
{
    public class RoundTests : PluginTest
    {
        /// <summary>
        /// Holding this object on a button stands for a player pressing it; it is shared by every
        /// test in the class.
        /// </summary>
        private static readonly GameObject Player = new GameObject("Player");

        /// <summary>
        /// A solo game with randomizing on, up to the frame on which the order exists: the map's points.
        /// </summary>
        private ExtractionPoint[] StartRound()
        {
            Load();
            SemiFunc.MenuActionSingleplayerGame("A");
            Frames(2);
            // Without includeInactive the deactivated truck point is left out, so only the map's
            // points come back.
            return LevelGenerator.Instance.GetComponentsInChildren<ExtractionPoint>();
        }

        // The point to find next: the one idle point that is not locked.
        private static ExtractionPoint Selected(ExtractionPoint[] points) =>
            points.Single(point => !point.isLocked && State(point) == ExtractionPoint.State.Idle);

        /// <summary>
        /// True once the round director holds an active extraction, whichever point started it.
        /// </summary>
        private static bool AnyActive => PointActive(RoundDirector.instance);

        private static void AssertTruckRemoved(bool removed)
        {
            Transform ceiling = LevelGenerator.Instance.GetComponentInChildren<StartRoom>().transform.Find("Ceiling");
            Transform hole = ceiling.Find("Ceiling Hole");
            Transform cover = ceiling.Find("RandomExtractionOrder ceiling cover");
            // A removal is checked four ways: the truck point is inactive, it is dropped from the
            // director's point list, its ceiling hole is hidden, and a cover sits in the hole's
            // place.
            Assert.Equal(!removed, Truck.gameObject.activeSelf);
            Assert.Equal(!removed, PointList(RoundDirector.instance).Contains(Truck.gameObject));
            Assert.Equal(!removed, hole.gameObject.activeSelf);
            // Find returns null when there is no cover, and the bool conversion is false for it.
            Assert.Equal(removed, (bool)cover);
            if (removed) Assert.Equal(hole.position, cover.position);
        }

        [Fact]
        public void TheTruckPointIsRemovedForTheHostAndForClientsOfARandomizingHost()
        {
            StartRound();
            AssertTruckRemoved(true);

            PlayAsClient(true);
            AssertTruckRemoved(true);
            // Each PlayAsClient loads a new level in a new room; with no published choice the
            // client keeps the truck.
            PlayAsClient(null);
            AssertTruckRemoved(false);
        }

        [Fact]
        public void TheHostGeneratesOneMoreMapExtraction()
        {
            StartRound();
            // Three map points is the native count, as the client below shows; the host's four
            // include the added one.
            Assert.Equal(4, MapRooms);
            Assert.Contains("Native room generation requested 4 map extractions", Log);

            PlayAsClient(true);
            Assert.Equal(3, MapRooms);
        }

        [Fact]
        public void TheShuffledOrderHoldsEachGeneratedPointOnce()
        {
            ExtractionPoint[] points = StartRound();

            string shuffled = Log.Split('\n').Single(line => line.Contains("Shuffled 4 generated points"));
            // Splitting the log line on a point's name followed by a bracket gives one piece more
            // than the name occurs, so after Skip(1) exactly one piece is left only if the point
            // is listed once.
            Assert.All(points, point => Assert.Single(shuffled.Split(point.name + " [").Skip(1)));
        }

        [Fact]
        public void APointStartedBeforeTheOrderLeavesTheRoundNative()
        {
            // The game runs without the plug-in until a point has started.
            SemiFunc.MenuActionSingleplayerGame("A");
            Frames(2);
            ExtractionPoint[] points = LevelGenerator.Instance.GetComponentsInChildren<ExtractionPoint>();
            points[0].ActivateTheFirstExtractionPointAutomaticallyWhenAPlayerLeaveTruck();
            Frames(1);

            // Loaded after the activation, so on its first frame it meets a point that has already
            // started and leaves the round to the game.
            Load();
            Frames(1);
            Assert.Contains("An extraction already started before initialization.", Log);
            points[0].Complete();
            Frames(1);
            // After that completion, pressing another point activates it, as it would without the
            // plug-in.
            points[1].OnClick();
            Assert.True(AnyActive);
        }

        [Fact]
        public void OnlyThePressOfTheCurrentPointActivates()
        {
            ExtractionPoint[] points = StartRound();
            ExtractionPoint selected = Selected(points);

            // Every point first goes through the game's automatic activation step, so only the
            // press and the director's call remain to be refused.
            foreach (ExtractionPoint point in points) point.ActivateTheFirstExtractionPointAutomaticallyWhenAPlayerLeaveTruck();
            foreach (ExtractionPoint point in points.Where(point => point != selected))
            {
                // Unlocked, so that only the plug-in's gate stands between the press and the point.
                point.UpdateLock(false);
                point.OnClick();
                // The director's own activation call is refused for these points as well.
                RoundDirector.instance.ExtractionPointActivate(point.GetComponent<PhotonView>().ViewID);
            }
            Assert.False(AnyActive);

            selected.OnClick();
            Assert.True(AnyActive);
        }

        [Fact]
        public void AClientsRequestNeedsTheCurrentPointAndAPlayerOnItsButton()
        {
            ExtractionPoint[] points = StartRound();
            ExtractionPoint selected = Selected(points);
            ExtractionPoint other = points.First(point => point != selected);
            // Sends a client's request by the point's PhotonView ID.
            Action<ExtractionPoint> request = point =>
                RoundDirector.instance.RequestExtractionPointActivationRPC(point.GetComponent<PhotonView>().ViewID);

            other.buttonGrabObject.playerGrabbing.Add(Player);
            // Refused for the other point although a player holds its button, and for the selected
            // point while nobody holds it.
            request(other);
            request(selected);
            Assert.False(AnyActive);

            selected.buttonGrabObject.playerGrabbing.Add(Player);
            request(selected);
            Assert.True(AnyActive);
        }

        [Fact]
        public void CompletingThePointSelectsTheNextAfterACooldownUntilTheEnd()
        {
            ExtractionPoint[] points = StartRound();

            // One pass per point; the log line expects four points in all.
            for (int done = 1; done <= points.Length; done++)
            {
                ExtractionPoint selected = Selected(points);
                selected.OnClick();
                Frames(1);
                selected.Complete();
                Frames(2);
                Assert.Contains($"Completed extraction {done}/4.", Log);

                // Inside the next point's second every idle point is locked and no press counts.
                ExtractionPoint[] idle = points.Where(point => State(point) == ExtractionPoint.State.Idle).ToArray();
                Assert.All(idle, point => Assert.True(point.isLocked));
                foreach (ExtractionPoint point in idle) point.OnClick();
                Assert.False(AnyActive);
                // Eleven frames of 0.1 seconds run past that second, so the next pass finds an
                // unlocked selected point.
                Frames(11);
            }
            Assert.Contains("Random extraction order finished", Log);
            // After the last point every point is unlocked again.
            Assert.All(points, point => Assert.False(point.isLocked));
        }

        [Fact]
        public void ADestroyedPointHandsTheRoundBack()
        {
            ExtractionPoint[] points = StartRound();
            UnityEngine.Object.Destroy(Selected(points).gameObject);
            // One frame lets the plug-in notice the missing point.
            Frames(1);

            Assert.Contains("Order control disabled for this round after an error.", Log);
            // Destroyed points convert to false, so this keeps only the surviving ones.
            ExtractionPoint[] left = points.Where(point => point).ToArray();
            Assert.All(left, point => Assert.False(point.isLocked));
            left[0].OnClick();
            Assert.True(AnyActive);
        }

        [Fact]
        public void TheOrderKeepsEachPointOnceAndMovesOnlyPastTheCompletedCurrentPoint()
        {
            // The null and the second a are dropped, so the order holds three distinct points; the
            // seed fixes their shuffled sequence, which the test does not depend on.
            var order = new ExtractionOrder<string>(new[] { "a", null, "b", "a", "c" }, new System.Random(7));
            Assert.Equal(new[] { "a", "b", "c" }, order.Points.OrderBy(point => point));

            string first = order.Current;
            // The predicate says the current point is not completed, so the order stays where it
            // is.
            Assert.False(order.AdvanceIfCompleted(point => point != first));
            Assert.Equal(first, order.Current);
            // With every point counted as completed, the order moves past all three and then
            // returns false.
            while (order.AdvanceIfCompleted(point => true)) { }
            Assert.Equal(3, order.Position);
            Assert.Null(order.Current);
            // An empty order has no current point from the start.
            Assert.Null(new ExtractionOrder<string>(new string[0], new System.Random(7)).Current);
        }

        /// <summary>
        /// A start room of its own: a truck point at the origin, and tiles by name, parent and place.
        /// </summary>
        private static Transform TruckRoom(params (string Name, string Parent, float X, float Z)[] tiles)
        {
            Transform room = new GameObject("Test Start Room", typeof(StartRoom)).transform;
            room.SetParent(LevelGenerator.Instance.transform);
            foreach ((string name, string parent, float x, float z) in tiles)
            {
                Transform tile = new GameObject(name).transform;
                // A tile is parented to an earlier tile found by that path, or to the room when
                // none is found, so parents must come first in the list.
                tile.SetParent(room.Find(parent) ?? room);
                // All tiles sit at height 4, so only x and z set the distances between them.
                tile.position = new Vector3(x, 4f, z);
            }
            // The truck point stays at the origin, which the ceiling test measures its distances
            // from.
            var point = new GameObject("Test Truck Point", typeof(PhotonView), typeof(ExtractionPoint));
            point.transform.SetParent(room);
            return room;
        }

        [Fact]
        public void TheCeilingHoleIsCoveredOnlyByANearSolidTilePreferringSiblings()
        {
            // StartRound loads the level and the plug-in; the one frame below lets the plug-in
            // handle the three extra start rooms.
            StartRound();
            // dx 6 and dz 8 are 10 units away: too far.
            Transform far = TruckRoom(("Ceiling", "", 0, 0), ("Ceiling Hole", "Ceiling", 6, 8), ("Ceiling Tile", "Ceiling", 6, 7));
            // The hole's sibling at distance 4 is chosen over a tile outside Roof at distance 1.
            Transform sibling = TruckRoom(("Roof", "", 0, 0), ("Ceiling Hole", "Roof", 0, 1), ("Ceiling Sibling", "Roof", 0, 5),
                ("Ceiling Elsewhere", "", 0, 2));
            // Neither tile under Ceiling is taken: one has the same name as its parent, and the
            // other has Hole in its name.
            Transform unfit = TruckRoom(("Ceiling", "", 0, 0), ("Ceiling Hole", "Ceiling", 0, 1), ("Ceiling", "Ceiling", 0, 2),
                ("Ceiling Tile Hole", "Ceiling", 0, 3));
            Frames(1);

            Assert.Contains("No ceiling-hole tile found near the removed truck extraction.", Log);
            Assert.True(far.Find("Ceiling/Ceiling Hole").gameObject.activeSelf);
            Assert.Contains("Replaced truck extraction ceiling hole Ceiling Hole with Ceiling Sibling.", Log);
            // The cover takes the hole's position, (0, 4, 1).
            Assert.Equal(new Vector3(0, 4, 1), sibling.Find("Roof/RandomExtractionOrder ceiling cover").position);
            Assert.Contains("No matching solid ceiling tile for Ceiling Hole; leaving the ceiling as generated.", Log);
            Assert.True(unfit.Find("Ceiling/Ceiling Hole").gameObject.activeSelf);
        }
    }
}
