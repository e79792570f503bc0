/*
 * Tracks one named stream of samples from a source node: it counts the index of the last published
 * sample and records when the stream has ended.
 */
using System;

namespace SoltaNor.Core
{
	public class Stream
	{
		private readonly INode source;
		private readonly string name;
		private long lastIndex;
		private bool ended;

		public Stream(INode source, string name)
		{
			this.source = source;
			this.name = name;
			// Starts at -1, so the first NotifyNextSample call makes the last published index 0.
			this.lastIndex = -1;
			this.ended = false;
		}

		public Stream(INode source) : this(source, BuildNewStreamId(source))
		{}

		public INode Source
		{
			get { return source; }
		}
		public string Name
		{
			get { return name; }
		}
		public long LastPublishedIndex
		{
			get { return lastIndex; }
		}
		public bool IsEnded
		{
			get { return ended; }
		}

		public void NotifyNextSample()
		{
			lastIndex++;
		}

		public void NotifyEndOfStream()
		{
			ended = true;
		}

		public override string ToString()
		{
			return "Stream["+name+"]";
		}

		private readonly static Random rand = new Random();

		public static string BuildNewStreamId(INode source)
		{
			// Random.Next excludes its upper bound, so ids range from 1 to 99998 and are
			// zero-padded to five digits; for example, 42 becomes "00042".
			return rand.Next(1,99999).ToString("00000");
		}
	}
}
