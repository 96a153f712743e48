/*
 * DelayTrigger fires its targets delay seconds after each Trigger call. Each call queues its own
 * firing, so several pending firings go off in order.
 */
using System.Collections.Generic;
using System.IO;

namespace TheEngine.Pawns.Worker
{
	public class DelayTrigger : PawnTargeting
	{
		[PawnProperty( Description = "Delay in seconds" )]
		public float delay;

		private int enqueueCount;
		private Queue<double> fireTimes;
		private double totalTime;

		public DelayTrigger( Engine engine )
			: base( engine )
		{ }

		public override void LevelStart()
		{
			enqueueCount = 0;
			fireTimes = new Queue<double>();
		}

		public override void Update( float seconds )
		{
			// Triggers are only counted here. Their fire times are set at the next Update, against
			// the total time before this frame's seconds are added.
			while ( enqueueCount > 0 )
			{
				fireTimes.Enqueue( totalTime + delay );
				enqueueCount--;
			}

			this.totalTime += seconds;

			// The test is strict, but time is added first. With delay 0, a trigger therefore fires
			// within the next Update.
			while ( fireTimes.Count > 0 && fireTimes.Peek() < totalTime )
			{
				fireTimes.Dequeue();
				TriggerTargets();
			}
		}

		public override void Trigger( object sender )
		{
			enqueueCount++;
		}

		public override void Load( BinaryReader reader, int version )
		{
			base.Load( reader, version );
			delay = reader.ReadSingle();
		}

		public override void Save( BinaryWriter writer, int version )
		{
			base.Save( writer, version );
			writer.Write( delay );
		}
	}
}
