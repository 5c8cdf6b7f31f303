/*
 * Batches ranking writes: rankings changed since the last flush are collected in a set, and a
 * one-shot timer flushes them all on a pool thread.
 */
using System.Collections.Generic;
using System.Threading;

namespace MagSiteLib
{
	/// <summary>
	/// 書き出していない AccessRanking を持ち、最初の変更の数秒後にまとめて書き出す。
	/// </summary>
	public class DelayedUpdater
	{
		private const int delayMilliseconds = 5000;

		private static HashSet<AccessRanking> pending = new HashSet<AccessRanking>();
		private static Timer timer = new Timer(delegate { Flash(); });

		/// <summary>
		/// 変更のあったランキングを書き出し待ちに加える。
		/// </summary>
		public static void Append(AccessRanking ranking)
		{
			lock (pending) {
				// Only the change that makes the set non-empty arms the timer, so later changes
				// never push a flush past five seconds after the first change.
				if (pending.Add(ranking) && pending.Count == 1)
					timer.Change(delayMilliseconds, Timeout.Infinite);
			}
		}

		/// <summary>
		/// 書き出し待ちのランキングをすべて今書き出す。
		/// </summary>
		public static void Flash()
		{
			// 書き出し中もロックを持つので、戻ったときには以前の変更がすべてファイルにある
			lock (pending) {
				foreach (AccessRanking ranking in pending)
					ranking.Write();
				pending.Clear();
			}
		}
	}
}
