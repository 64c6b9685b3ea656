// Stand-in for DOTween: the tweens that the game's scripts start, moved by the frame loop in game time.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, OutCubic }

    public class Tweener
    {
        Ease ease = Ease.Linear;
        public Tweener SetEase(Ease ease) { this.ease = ease; return this; }
        public Tweener SetAutoKill() => this;

        // Moves the target from where it stands now to the end, on an arc of that height per jump.
        internal static Tweener Start(Transform target, Vector3 end, float height, int jumps, float duration)
        {
            var tween = new Tweener();
            var from = target.position;
            float elapsed = 0;
            Engine.tweens.Add(() =>
            {
                if (target.owner.destroyed) return true;
                elapsed += Engine.step;
                float t = Math.Min(elapsed / duration, 1);
                float eased = tween.ease == Ease.OutCubic ? 1 - (1 - t) * (1 - t) * (1 - t) : t;
                target.position = from + (end - from) * eased + new Vector3(0, height * MathF.Abs(MathF.Sin(MathF.PI * t * jumps)), 0);
                return t >= 1;
            });
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            Tweener.Start(target, endValue, 0, 1, duration);

        public static Tweener DOJump(this Rigidbody target, Vector3 endValue, float jumpPower, int numJumps, float duration) =>
            Tweener.Start(target.transform, endValue, jumpPower, numJumps, duration);
    }
}
