/*
 * Runs a timed value animation on a background thread. Run sets the start value, then starts
 * DoWork asynchronously. DoWork steps a fraction from 0 to 1 at Fps steps per second over Duration
 * seconds, passes each step through TransformValue and raises OnValueChange. Subclasses reshape
 * the curve by overriding TransformValue: RangeInterpolator maps it linearly onto Begin..End, and
 * WaveInterpolator maps it onto an S-shaped tanh curve. The calling thread and the worker share
 * m_interpolatedValue, m_cancelled and m_loop without locking.
 */
using System;

namespace CalteBex.SubclassedEditor.Animation
{
	public class Interpolator
	{
		public delegate void ValueChangeDelegate();

		public event ValueChangeDelegate OnValueChange;

		protected float m_duration = 0.25f;
		private int m_fps = 20;

		private bool m_cancelled;
		protected float m_interpolatedValue;
		private bool m_loop;

		private delegate void DoWorkDelegate();

		public Interpolator(float duration)
		{
			m_duration = duration;
		}

		public virtual void Cancel()
		{
			m_cancelled = true;
		}

		public virtual void Run()
		{
			m_interpolatedValue = TransformValue(0);
			DoWorkDelegate del = new DoWorkDelegate(DoWork);
			del.BeginInvoke(null, null);
		}

		public virtual float Duration
		{
			get
			{
				return m_duration;
			}

			set
			{
				m_duration = value;
			}
		}

		public int Fps
		{
			get
			{
				return m_fps;
			}

			set
			{
				m_fps = value;
			}
		}


		public virtual float InterpolatedValue
		{
			get
			{
				return m_interpolatedValue;
			}
		}

		public virtual bool Loop
		{
			get
			{
				return m_loop;
			}

			set
			{
				m_loop = value;
			}
		}

		private void DoWork()
		{
			m_cancelled = false;
			// Steps are truncated to whole numbers: 0.25 s at 20 fps gives count 5, so i runs 0..5
			// (six values, 0 to 1 in fifths), with a sleep of 1000/20 = 50 ms after each.
			int count = (int)(m_duration * m_fps);
			int timeSleep = (int)(1000f / m_fps);

			do
			{
				if (m_cancelled)
					break;

				for (int i = 0; i <= count; i++)
				{
					if (m_cancelled)
						break;

					// If count is 0 (duration times fps below 1), the single step is the end.
					float fraction = count > 0 ? (float)i / count : 1f;
					m_interpolatedValue = TransformValue(fraction);

					if (OnValueChange != null)
						OnValueChange();

					System.Threading.Thread.Sleep(timeSleep);
				}

				// This runs after the for loop ends, including after a Cancel break, so a
				// cancelled run still lands on the end value and raises one final change.
				m_interpolatedValue = TransformValue(1);

				if (OnValueChange != null)
					OnValueChange();

			} while (m_loop);

			m_cancelled = false;
		}

		/// <summary>
		/// Allows for a transformation on interpolated value 
		/// before it is returned back to caller
		/// </summary>
		protected virtual float TransformValue(float baseValue)
		{
			return baseValue;
		}
	}

	public class RangeInterpolator : Interpolator
	{
		protected float m_begin = 0f;
		protected float m_end = 1f;

		public RangeInterpolator(float duration) :
			base(duration)
		{
			m_begin = 0;
			m_end = 1;
		}

		public RangeInterpolator(float duration, float begin, float end) :
			base(duration)
		{
			m_begin = begin;
			m_end = end;
		}

		public float Begin
		{
			get
			{
				return m_begin;
			}

			set
			{
				m_begin = value;
			}
		}

		public float End
		{
			get
			{
				return m_end;
			}

			set
			{
				m_end = value;
			}
		}


		protected override float TransformValue(float baseValue)
		{
			float d = m_end - m_begin;
			// Linear map from the 0..1 fraction: with begin 10 and end 30, a fraction of 0.5 gives
			// 20 * 0.5 + 10 = 20.
			return (d * baseValue) + m_begin;
		}
	}



	public class WaveInterpolator : RangeInterpolator
	{
		public WaveInterpolator(float duration) :
			base(duration)
		{
		}

		public WaveInterpolator(float duration, float begin, float end) :
			base(duration, begin, end)
		{
		}

		protected override float TransformValue(float baseValue)
		{
			// tanh(3.5) + 1 is about 1.998, not 2, so fractions above 0.99 snap to the exact end
			// value.
			if (baseValue > 0.99f)
				return m_end;

			//Spread this range out by 5 and starting point by 1.5
			double x = (5 * baseValue) - 1.5;

			// And get the tanh at this location (plus 1)
			float t = (float)Math.Tanh(x) + 1f;

			float d = m_end - m_begin;
			t *= d / 2f;
			// With begin 0 and end 100, a fraction of 0 gives x = -1.5 and t ≈ 0.095 * 50 ≈ 4.7,
			// and a fraction of 0.3 gives x = 0 and t = 50, so the curve starts slightly above
			// Begin and is steepest near 30%.
			t += m_begin;

			return t;
		}
	}

}
