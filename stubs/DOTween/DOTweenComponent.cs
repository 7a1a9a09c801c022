// Stand-in for DOTween's hidden [DOTween] object: the behaviour that runs every live tween each
// frame.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Made on the first tween, on an object kept across scene loads; its Update advances every
    /// live tween by Time.deltaTime and drops the ones that are over.
    /// </summary>
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        static DOTweenComponent instance;
        readonly List<Tweener> tweens = new List<Tweener>();

        /// <summary>
        /// Adds a tween to the runner, making the runner if there is none (or it was destroyed).
        /// </summary>
        internal static void Add(Tweener tween)
        {
            if (instance == null)
            {
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<DOTweenComponent>();
            }
            instance.tweens.Add(tween);
        }

        void Update()
        {
            // Tweens made by a callback during this pass join the list and start next frame.
            foreach (Tweener tween in tweens.ToArray())
            {
                if (tween.Step(Time.deltaTime))
                {
                    tweens.Remove(tween);
                }
            }
        }
    }
}
