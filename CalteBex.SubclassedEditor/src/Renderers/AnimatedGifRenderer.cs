using System;
using System.Collections.Generic;
using CalteBex.SubclassedEditor.Animation;
using System.Drawing.Imaging;
using System.Drawing;
using CalteBex.Logging;

namespace CalteBex.SubclassedEditor.Renderers
{
	/// <summary>
	/// Plays a multi-frame GIF by mapping interpolated time, in hundredths of a second, to a frame.
	/// </summary>
	public class AnimatedGifRenderer : BitmapRenderer
	{
		protected const int PropertyTagFrameDelay = 0x0000000000005100;
	
		protected RangeInterpolator m_interpolator;
		protected FrameDimension m_frameDimension;
		protected int m_frameCount;
		protected int m_curFrameIndex = 0;

		protected struct AniGifFrame
		{
			public int BeginTimestamp;
			public int EndTimestamp;
		}

		protected List<AniGifFrame> m_frames;

		public AnimatedGifRenderer(string filename) :
			base(filename, false)
		{
			m_frames = new List<AniGifFrame>();
			LoadAnimatedGif(filename);
		}

		protected void LoadAnimatedGif(string filename)
		{
			if (m_bitmap == null)
				return;

			// Store dimension and frame count
			m_frameDimension = new FrameDimension(m_bitmap.FrameDimensionsList[0]);
			// With one frame no interpolator is made and Render draws the bitmap unchanged.
			m_frameCount = m_bitmap.GetFrameCount(m_frameDimension);

			// Build my frame store, initting my begin and end stamps
			// approprately for each frame
			if (m_frameCount > 1)
			{
				int lastFrameEnd = 0;
				PropertyItem frameDelayItem = m_bitmap.GetPropertyItem(PropertyTagFrameDelay);
				byte[] frameDelays = frameDelayItem.Value;
				for (int i = 0; i < m_frameCount; i++)
				{
					AniGifFrame frame = new AniGifFrame();
					frame.BeginTimestamp = lastFrameEnd;
					// The frame delay property holds one 4-byte delay per frame; delays of 10 and
					// 20 give frames 0..9 and 10..29.
					// libgdiplus holds only the active frame's delay: each frame is read from itself.
					if (frameDelays.Length < (i + 1) * 4)
					{
						m_bitmap.SelectActiveFrame(m_frameDimension, i);
						frameDelays = m_bitmap.GetPropertyItem(PropertyTagFrameDelay).Value;
					}
					lastFrameEnd += BitConverter.ToInt32(frameDelays, frameDelays.Length < (i + 1) * 4 ? 0 : i * 4);

					// End timestamp refers to 1/100th's of a second
					frame.EndTimestamp = lastFrameEnd - 1;
					m_frames.Add(frame);
				}

				// Note the interpolator duration can be slightly less then 
				// the last frame end timestamp to make sure we don't fall off
				// the cliff.
				m_interpolator = new RangeInterpolator(lastFrameEnd / 100f, 
					0, lastFrameEnd - 1);
				// The value only advances 5 times a second, so frame changes are limited to that
				// rate.
				m_interpolator.Fps = 5;
				m_interpolator.Loop = true;
				m_interpolator.OnValueChange += Interpolator_OnValueChange;
				m_interpolator.Run();
			}
		}

		public override void Dispose()
		{
			if (m_interpolator != null)
				m_interpolator.Cancel();
			base.Dispose();
		}

		protected virtual void Interpolator_OnValueChange()
		{
			// The rectangle passed is a placeholder; receivers repaint from the event itself.
			Rectangle invalidRect = new Rectangle(0, 0, 1, 1);
			RaiseRefreshViewEvent(invalidRect);
		}

		#region Overrides

		public override bool Render(Graphics g)
		{
			if (m_bitmap == null)
				return true;

			try
			{
				if (m_frameCount > 1)
				{
					int curTimestamp = (int)m_interpolator.InterpolatedValue;
					for (int i = 0; i < m_frames.Count; i++)
					{
						AniGifFrame frame = m_frames[i];
						if (curTimestamp >= frame.BeginTimestamp &&
							curTimestamp <= frame.EndTimestamp)
						{
							m_curFrameIndex = i;
							m_bitmap.SelectActiveFrame(m_frameDimension, i);
							break;
						}

					}

				}
				return base.Render(g);
			}
			catch (Exception ex)
			{
				SELogging.HandleException(SEExceptionPolicy.ExpectedException, ex);
				// After a drawing failure animation stops for good and only the current frame is
				// drawn.
				m_frameCount = 0;
				m_frames.Clear();
				if (m_interpolator != null)
					m_interpolator.Cancel();
				return true;
			}
		}

		#endregion
	}
}
