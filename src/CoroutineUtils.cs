/*
 * Runs a coroutine through a wrapper iterator that catches exceptions from each step and passes
 * them to done, or passes null once the inner iterator finishes; either way the coroutine then
 * ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class CoroutineUtils {
	public static Coroutine StartThrowingCoroutine(this MonoBehaviour monoBehaviour, IEnumerator enumerator, Action<Exception> done) {
		return monoBehaviour.StartCoroutine(RunThrowingIterator(enumerator, done));
	}

	public static IEnumerator RunThrowingIterator (IEnumerator enumerator, Action<Exception> done)
	{
		while (true) {
			object item;

			try {
				if (!enumerator.MoveNext()) {
					break;
				}

				item = enumerator.Current;
			} catch (Exception error) {
				done(error);
				yield break;
			}

			yield return item;
		}

		done(null);
	}
}
