// J43-J46: the utilities and the loose helper scripts, in small scenes run through the engine stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Util;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each test calls Engine.Reset before building anything. The two scene tests then build their
/// objects through Load.
/// </summary>
public class HelperTests
{
    /// <summary>
    /// Registers the build callback as the scene named Test, loads it and runs one frame, so the
    /// objects the callback makes exist and have been stepped once before the test looks at them.
    /// Every caller reuses the same scene name.
    /// </summary>
    static void Load(Action build)
    {
        Engine.AddScene("Test", build);
        SceneManager.LoadScene("Test");
        Engine.Frame();
    }

    [Fact]
    public void J43_Util_ComparesRemapsCentresAndShuffles()
    {
        Engine.Reset();
        // With a tolerance of 0.05, y components that differ by 0.04 are expected to match, and a
        // difference of 0.1 is expected not to.
        Assert.True(GARTEZA_Util.NearlyEqual(new Vector3(1f, 2f, 3f), new Vector3(1f, 2.04f, 3f), 0.05f));
        Assert.False(GARTEZA_Util.NearlyEqual(new Vector3(1f, 2f, 3f), new Vector3(1f, 1.9f, 3f), 0.05f));
        Assert.True(GARTEZA_Util.NearlyEqual(2.04f, 2f, 0.05f));
        Assert.False(GARTEZA_Util.NearlyEqual(1f, 2f, 0.05f)); // far below counts too

        // 5 is halfway through 0..10, and halfway through 0..2 is 1. The last argument is the
        // number of decimal places xUnit compares.
        Assert.Equal(1f, GARTEZA_Util.RemapRange(5f, 0f, 10f, 0f, 2f), 4);
        // 2.5 is a quarter of the way through 0..10. With the output running from 1 down to 0,
        // that gives 1 - 0.25 = 0.75.
        Assert.Equal(0.75f, GARTEZA_Util.RemapRangeClamped(2.5f, 0f, 10f, 1f, 0f), 4); // reversed output range
        // Inputs past either end clamp to the matching output end: 20 is past 10 and gives 0, and
        // -5 is before 0 and gives 1.
        Assert.Equal(0f, GARTEZA_Util.RemapRangeClamped(20f, 0f, 10f, 1f, 0f), 4);
        Assert.Equal(1f, GARTEZA_Util.RemapRangeClamped(-5f, 0f, 10f, 1f, 0f), 4);
        // Halfway through 0..3 is 1.5, and the integer overload is expected to give 1.
        Assert.Equal(1, GARTEZA_Util.RemapRange(5, 0, 10, 0, 3)); // integer division truncates
        // 150 lies past 100 and -3 lies before 1, so they clamp to 255 and 1.
        Assert.Equal(255, GARTEZA_Util.RemapRangeClamped(150, 1, 100, 1, 255));
        Assert.Equal(1, GARTEZA_Util.RemapRangeClamped(-3, 1, 100, 1, 255));

        // The centroid is the mean: x is (0 + 2 + 1) / 3 = 1 and y is (0 + 0 + 3) / 3 = 1. The
        // list and array overloads must agree, and the two-point overload gives the midpoint (1,
        // 0, 0).
        var points = new List<Vector3> { new Vector3(0f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(1f, 3f, 0f) };
        Assert.Equal(new Vector3(1f, 1f, 0f), GARTEZA_Util.Centroid(points));
        Assert.Equal(new Vector3(1f, 1f, 0f), GARTEZA_Util.Centroid(points.ToArray()));
        Assert.Equal(new Vector3(1f, 0f, 0f), GARTEZA_Util.Centroid(points[0], points[1]));
        // A is never moved, so the expected centroid of A and B is half of B's (0, 4, 2).
        var a = new GameObject("A").transform;
        var b = new GameObject("B").transform;
        b.position = new Vector3(0f, 4f, 2f);
        Assert.Equal(new Vector3(0f, 2f, 1f), GARTEZA_Util.Centroid(new List<Transform> { a, b }));
        Assert.Equal(new Vector3(0f, 2f, 1f), GARTEZA_Util.Centroid(new[] { a, b }));

        // Seeding makes the shuffle repeatable. Sorting the result back into 0..49 shows that no
        // element was lost or duplicated, and the unsorted comparison shows that the order did
        // change.
        UnityEngine.Random.InitState(7);
        var list = Enumerable.Range(0, 50).ToList();
        list.Shuffle();
        Assert.Equal(Enumerable.Range(0, 50), list.OrderBy(i => i));
        Assert.NotEqual(Enumerable.Range(0, 50), list);
    }

    /// <summary>
    /// After Shader.Register, Get is expected to build one material for the shader, name it from
    /// the shader path and return that same material on a repeat call.
    /// </summary>
    [Fact]
    public void J44_MaterialFactory_OneMaterialPerShaderUntilDisposed()
    {
        Engine.Reset();
        Shader.Register("Hidden/Post FX/Bloom");
        var factory = new MaterialFactory();
        Material bloom = factory.Get("Hidden/Post FX/Bloom");
        Assert.Same(bloom, factory.Get("Hidden/Post FX/Bloom"));
        Assert.Equal("PostFX - Bloom", bloom.name);
        Assert.Equal(HideFlags.DontSave, bloom.hideFlags);
        Assert.Same(Shader.Find("Hidden/Post FX/Bloom"), bloom.shader);
        // A shader name that was never registered throws ArgumentException instead of returning a
        // material.
        Assert.Throws<ArgumentException>(() => factory.Get("Hidden/Post FX/Missing"));

        // After Dispose and one frame, the old material compares equal to null through
        // UnityEngine.Object's overloaded equality, even though the variable still holds it. The
        // next Get then builds a new material.
        factory.Dispose();
        Engine.Frame();
        Assert.True(bloom == null);
        Assert.NotSame(bloom, factory.Get("Hidden/Post FX/Bloom"));
    }

    [Fact]
    public void J45_PickupParentMover_CopiesPrefabSlidesAndTurns()
    {
        Engine.Reset();
        PickupParentMover mover = null;
        Load(() =>
        {
            // The template sits under an inactive holder, so it is inactive in the hierarchy, like
            // a prefab asset. FindObjectsOfType skips inactive objects, so the 3000 counted are
            // the mover's copies.
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            var prefab = new GameObject("Pickup");
            prefab.transform.SetParent(holder.transform, false);
            prefab.AddComponent<MeshFilter>();
            mover = new GameObject("Mover").AddComponent<PickupParentMover>();
            // The mover starts at x = 5, y = 1. Over two seconds x is expected to swing between 4
            // and 6, while y stays at 1.
            mover.transform.position = new Vector3(5f, 1f, 0f);
            mover.prefabToInst = prefab;
            mover.DoMove = true;
            mover.DoRotate = true;
        });
        Assert.Equal(3000, UnityEngine.Object.FindObjectsOfType<MeshFilter>().Length);

        // min and max start at opposite extremes, so the first frame sets both.
        float min = float.MaxValue, max = float.MinValue;
        int frames = 0;
        while (Time.time < 2f)
        {
            Engine.Frame();
            frames++;
            min = Mathf.Min(min, mover.transform.position.x);
            max = Mathf.Max(max, mover.transform.position.x);
        }
        Assert.Equal(4f, min, 1);
        Assert.Equal(6f, max, 1);
        Assert.Equal(1f, mover.transform.position.y, 4);
        // The rotation grows 0.2 degrees per frame, counting the loop's frames plus the one frame
        // run by Load.
        Assert.Equal(0.2f * (frames + 1), Quaternion.Angle(Quaternion.identity, mover.transform.rotation), 1);
    }

    [Fact]
    public void J46_WheelController_ArrowsSpinWheelAndFeedMotionAmount()
    {
        Engine.Reset();
        ExampleWheelController wheel = null;
        MeshRenderer renderer = null;
        Load(() =>
        {
            var go = new GameObject("Wheel");
            // Gravity is off, so only the controller acts on the body.
            go.AddComponent<Rigidbody>().useGravity = false;
            wheel = go.AddComponent<ExampleWheelController>();
            wheel.acceleration = 10f;
            renderer = new GameObject("MotionVectors").AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Register("MotionVectors"));
            wheel.motionVectorRenderer = renderer;
        });
        Rigidbody body = wheel.GetComponent<Rigidbody>();
        // Unity's default cap is 7 rad/s, so a value of 100 shows that the controller raised it.
        Assert.Equal(100f, body.maxAngularVelocity);

        // Holding up for 1 s spins the wheel negatively about x. The shader amount is expected to
        // track -angularVelocity.x / 100, so -10 rad/s would give 0.1.
        Input.SetKey(KeyCode.UpArrow, true);
        Engine.Run(1f);
        float amount = renderer.material.GetFloat("_MotionAmount");
        Assert.True(body.angularVelocity.x < -5f);
        Assert.Equal(-body.angularVelocity.x / 100f, amount, 1);
        Assert.InRange(amount, 0.05f, 0.2f);
        // Three more seconds of holding saturate the amount at 0.25.
        Engine.Run(3f);
        Assert.Equal(0.25f, renderer.material.GetFloat("_MotionAmount"));

        // Switching to down for 8 s reverses the spin past +25 rad/s, and the amount saturates at
        // -0.25.
        Input.SetKey(KeyCode.UpArrow, false);
        Input.SetKey(KeyCode.DownArrow, true);
        Engine.Run(8f);
        Assert.True(body.angularVelocity.x > 25f);
        Assert.Equal(-0.25f, renderer.material.GetFloat("_MotionAmount"));
    }
}
