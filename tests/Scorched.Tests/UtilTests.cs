/*
 * Checks small helpers one by one: a frame-driven float animation, Bezier point sampling, email
 * validation, hex colour conversion, a Vector3 JSON converter and seeded random picks. Only the
 * animation test pumps engine frames. The test that switches culture puts the old culture back in
 * a finally block, so a failed assertion cannot leak it into later tests.
 */
using System.Collections.Generic;
using System.Globalization;
using CyviLin.Extension;
using CyviLin.Util;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Scorched.Tests
{
    [Collection("Engine")]
    public class UtilTests
    {
        [Fact]
        public void AnimatonReachesItsTargetAndCallsItsEndAction()
        {
            Engine.Reset();
            bool ended = false;
            var anim = new AnimatonFloat();
            // Zero to ten over a duration of 1; a single frame must land strictly between the
            // ends.
            anim.StartAnimation(Animaton.AnimType.ConstantTime, 0f, 10f, 1f, () => ended = true);
            Engine.Frame();
            Assert.InRange(anim.Actual, 0.1f, 9.9f);
            // Forty more frames are enough to finish, so the value must be exactly 10 and the end
            // action must have run.
            for (int i = 0; i < 40; i++) Engine.Frame();
            Assert.Equal(10f, anim.Actual);
            Assert.True(ended);
        }

        [Fact]
        public void BezierDrawingPointsStartAndEndOnTheControlPoints()
        {
            // Seven control points form two cubic segments that share the point (40, 0).
            var controls = new List<IntVector2> { new IntVector2(0, 0), new IntVector2(10, 40), new IntVector2(30, 40), new IntVector2(40, 0),
                                                  new IntVector2(50, -40), new IntVector2(70, -40), new IntVector2(80, 0) };
            List<IntVector2> points = Bezier.CalculateDrawingPoints(controls, 10);
            // Ten steps per segment: 2 × 10 + 1 = 21 points, with index 10 on the shared point.
            Assert.Equal(21, points.Count);
            Assert.Equal((0, 0), (points[0].x, points[0].y));
            Assert.Equal((40, 0), (points[10].x, points[10].y));
            Assert.Equal((80, 0), (points[20].x, points[20].y));
            // Three control points cannot make a cubic segment, so no points come back.
            Assert.Empty(Bezier.CalculateDrawingPoints(controls.GetRange(0, 3), 10));
        }

        [Fact]
        public void EmailValidatorRefusesMalformedAddresses()
        {
            Assert.True(EmailValidator.IsValid("player.one@example.com"));
            Assert.False(EmailValidator.IsValid("player.one@example"));
            // The uppercase letters alone cause this address to be refused.
            Assert.False(EmailValidator.IsValid("Player@Example.com"));
            Assert.False(EmailValidator.IsValid("a@b"));
        }

        [Fact]
        public void ColorUtilHexRoundTrip()
        {
            var color = new Color32(18, 52, 86, 120);
            string hex = ColorUtil.ToHexaString(color, true);
            // 18, 52, 86 and 120 are 0x12, 0x34, 0x56 and 0x78; passing true appends alpha as the
            // last pair.
            Assert.Equal("12345678", hex);
            Assert.Equal(color, (Color32)ColorUtil.ToColor(hex));
            // A two-digit string yields fully transparent black.
            Assert.Equal(new Color(0, 0, 0, 0), ColorUtil.ToColor("12"));
        }

        [Fact]
        public void Vector3StringConverterReadsBackWhatItWroteUnderADecimalCommaCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var converter = new Vector3StringConverter();
                string json = JsonConvert.SerializeObject(new Vector3(1.5f, -2.25f, 3f), converter);
                // The output uses dots and comma separators under de-DE too, so reading it back
                // does not depend on the culture.
                Assert.Equal("\"1.5,-2.25,3\"", json);
                Assert.Equal(new Vector3(1.5f, -2.25f, 3f), JsonConvert.DeserializeObject<Vector3>(json, converter));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void SameSeedRepeatsTheRandomPicks()
        {
            // Reseeding with the same value must repeat the enum, colour, integer and float picks,
            // in the same order.
            Rnd.SetSeed(42);
            var first = (EnumUtil.GetRandom<KeyCode>(), ColorUtil.GetRandom(true), Rnd.Range(0, 3), Rnd.Range(1f, 2f));
            Rnd.SetSeed(42);
            var second = (EnumUtil.GetRandom<KeyCode>(), ColorUtil.GetRandom(true), Rnd.Range(0, 3), Rnd.Range(1f, 2f));
            Assert.Equal(first, second);
            // The integer Range excludes its upper bound, so 0 to 3 yields only 0, 1 or 2.
            for (int i = 0; i < 200; i++) Assert.InRange(Rnd.Range(0, 3), 0, 2);
        }
    }
}
