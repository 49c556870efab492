/*
 * Unit checks of easing curves, the API endpoint, Tools' rect, rule and shuffle helpers, and
 * signal binding on a fresh GlobalContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleSignals;
using UnityEngine;
using Xunit;

public class StudioTests
{
    [Fact]
    public void EasingStartsAtZeroEndsAtOneAndSpringsOvershoot()
    {
        foreach (Anims.Modes mode in new[] { Anims.Modes.Linear, Anims.Modes.EaseIn, Anims.Modes.EaseOut, Anims.Modes.EaseInOut, Anims.Modes.Spring, Anims.Modes.SpringTight, Anims.Modes.SpringLoose }) {
            // Times before 0 clamp to 0, and each mode ends within four decimals of 1.
            Assert.Equal(0f, Anims.getPct(-0.2f, 1f, mode));
            Assert.Equal(0f, Anims.getPct(0f, 1f, mode));
            Assert.Equal(1f, Anims.getPct(1f, 1f, mode), 4);
        }
        foreach (Anims.Modes mode in new[] { Anims.Modes.Spring, Anims.Modes.SpringTight, Anims.Modes.SpringLoose })
            Assert.True(Enumerable.Range(1, 99).Max(i => Anims.getPct(i / 100f, 1f, mode)) > 1f);
        Assert.True(Enumerable.Range(1, 99).All(i => Anims.getPct(i / 100f, 1f, Anims.Modes.EaseInOut) <= 1f));
    }

    [Fact]
    public void ApiRequestsGoToTheLiveServerOverHttps()
    {
        Assert.Equal("https://api.backend.example/v1/signup", NetworkModel.Instance.getEndpoint("signup"));
    }

    [Fact]
    public void RectOverlapIsNegativeApartZeroTouchingPositiveOverlapping()
    {
        Rect a = new Rect(0, 0, 10, 10);
        // For b at x 11 the x overlap is min(10,21) minus max(0,11), which is -1. Touching at x 10
        // gives 0, and b at (5,5) gives 5.
        Assert.True(Tools.RectOverlap(a, new Rect(11, 0, 10, 10)) < 0);
        Assert.Equal(0f, Tools.RectOverlap(a, new Rect(10, 0, 10, 10)));
        Assert.True(Tools.RectOverlap(a, new Rect(5, 5, 10, 10)) > 0);
    }

    [Fact]
    public void MatchRulesFallBackToTheDefault()
    {
        var rules = new Dictionary<string, string> { { "RoundTime", "90" } };
        Assert.Equal(90f, Tools.getFloat("RoundTime", rules, 300f));
        Assert.Equal(300f, Tools.getFloat("DrawCount", rules, 300f));
        Assert.Equal(-1, Tools.getInt("DrawCount", rules));
    }

    [Fact]
    public void SeededShuffleRepeats()
    {
        // ShuffleListSeeded draws from UnityEngine.Random, so InitState just before it fixes the
        // order.
        List<int> Deal(int seed) {
            UnityEngine.Random.InitState(seed);
            var list = Enumerable.Range(0, 52).ToList();
            Tools.ShuffleListSeeded(list);
            return list;
        }
        Assert.Equal(Deal(7), Deal(7));
        Assert.NotEqual(Deal(7), Deal(8));
        Assert.NotEqual(Enumerable.Range(0, 52), Deal(7));
    }

    class Listener
    {
        public int every, once;
        [ListenTo(typeof(PauseGameSignal))] void OnPause() => every++;
        [ListenTo(typeof(PauseGameSignal), ListenerType.Once)] void OnPauseOnce() => once++;
    }

    [Fact]
    public void SignalsReachBoundListenersOnceFiresOnceAndUnregisteredFail()
    {
        Engine.Reset();
        new GameObject("GlobalContext").AddComponent<GlobalContext>();
        var listener = new Listener();
        GlobalContext.BindSignals(listener);
        // Binding can precede registration, but invoking a type that no context has registered
        // throws.
        Assert.Throws<ApplicationException>(() => GlobalContext.Invoke<PauseGameSignal>());
        GlobalContext.RegisterSignals(new SignalContextCommon());
        // Of the two invokes, each reaches the every-time listener, but the Once listener fires
        // only on the first.
        GlobalContext.Invoke<PauseGameSignal>();
        GlobalContext.Invoke<PauseGameSignal>();
        Assert.Equal(2, listener.every);
        Assert.Equal(1, listener.once);
        Assert.Throws<ApplicationException>(() => GlobalContext.Invoke<OneSolitaire.TimerCountdownSignal>(5));
    }
}
