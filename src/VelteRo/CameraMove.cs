/*
 * Moves an orthographic camera over a rectangular area using touch input: one finger pans, two
 * fingers pinch-zoom, and a released swipe keeps gliding while it slows down. Init places the
 * camera and derives a movement range from the area. Set, Move, SetCenter and each drag or glide
 * step then end in RoundingPosition, which applies that range to the local position. Callers are
 * expected to call TouchStart, then Update each frame, then TouchEnd. These share the previous
 * touch samples and the mode flags.
 */
namespace VelteRo
{
	public class CameraMove
	{
		/// <summary>
		/// Zoom bounds: pinching keeps orthographicSize between 1 and 6.
		/// </summary>
		const float MIN_OG_SIZE		= 1;
		const float MAX_OG_SIZE		= 6;
		const float DISTANCE		= 35;
		/// <summary>
		/// Added to local z by Set, and also part of the upper z bound of the movement range.
		/// </summary>
		const float LOCAL_DISTANCE	= 60;
		
		public UnityEngine.Camera	camera		{get; private set;}
		/// <summary>
		/// Multiplier on each drag and glide step; Init resets it to 1.
		/// </summary>
		public float				moveRate	{get; set;}
		
		UnityEngine.Transform		cameraTf_;
		bool						isTouchMode_;
		bool						isPinchiMode_;
		bool						isInertia_;
		float						pinchDistance_;
		float						areaPosX_;
		float						areaPosZ_;
		float						minX_;
		float						minZ_;
		float						maxX_;
		float						maxZ_;
		/// <summary>
		/// Latest touch sample; prevPos2_ holds the one before it, and their difference becomes the
		/// glide velocity at TouchEnd.
		/// </summary>
		UnityEngine.Vector2			prevPos_;
		UnityEngine.Vector2			prevPos2_;
		UnityEngine.Vector2			inertia_;
		/// <summary>
		/// Seconds since prevPos_ was last replaced, so the samples advance at least every 0.03 s
		/// even while the finger is still.
		/// </summary>
		float						prevCnt_;

		public void Init(UnityEngine.Camera _camera, AreaObject area)
		{
			// This reads the property, not the parameter: the first Init starts at size 3, and a
			// later Init keeps the zoom of the previously held camera.
			float og_size = 3;
			if (null != camera)
			{
				og_size = camera.orthographicSize;
			}
			camera = _camera;
			cameraTf_ = camera.transform;
			moveRate = 1;
            
			isTouchMode_ = false;
			isPinchiMode_ = false;
			isInertia_ = false;
			cameraTf_.position			= new UnityEngine.Vector3(0, 30, 0);
			cameraTf_.eulerAngles		= new UnityEngine.Vector3(30, 225, 0);
			camera.orthographicSize		= og_size;

			areaPosX_ = area.pos_x;
			areaPosZ_ = area.pos_z;
			UpdateMoveRange(area);
			SetCenter();
		}

		public void UpdateMoveRange(AreaObject area)
		{
			// This is size/√2; for example, size 10 gives about 7.07.
			var length_x = UnityEngine.Mathf.Sqrt(area.size_x*area.size_x/2);
			var length_z = UnityEngine.Mathf.Sqrt(area.size_z*area.size_z/2);

            // Needs the camera to have a parent: that parent is moved onto the area, and the range
            // below is in the parent's local space.
            var v = cameraTf_.parent.transform.position;
            v.x = area.pos_x;
            v.z = area.pos_z;
            cameraTf_.parent.transform.position = v;
            
			// With size_x = size_z = 10, x runs -7.07..7.07 and z runs 50..66.14 (7.07 + 7.07 + 60
			// - 8).
			minX_ = -length_z;
			minZ_ = +50;

			maxX_ = +length_x;
			maxZ_ = +length_x + length_z + LOCAL_DISTANCE - 8;

		}
		
		public void Set(float x, float z)
		{
			UnityEngine.Vector3 pos = cameraTf_.position;
			// Offsets are relative to the area position; local z is then pushed back by
			// LOCAL_DISTANCE before the range is applied.
			pos.x = areaPosX_ + x;
			pos.z = areaPosZ_ + z;
			cameraTf_.position = pos;

			pos = cameraTf_.localPosition;
			pos.z += LOCAL_DISTANCE;
			cameraTf_.localPosition = pos;

			RoundingPosition();
		}
		
		public void Move(float x, float z)
		{
			UnityEngine.Vector3 pos = cameraTf_.position;
			pos.x += x;
			pos.z += z;
			cameraTf_.position = pos;

			RoundingPosition();
		}

		public void SetCenter()
		{
			UnityEngine.Vector3 pos = cameraTf_.localPosition;
			// Midpoint of the range; for the 10 by 10 example this is local (0, 58.07).
			pos.x = (minX_ + maxX_)/2;
			pos.z = (minZ_ + maxZ_)/2;
			cameraTf_.localPosition = pos;

			RoundingPosition();
		}
        
		// タッチ開始
		public void TouchStart()
		{
			// Two fingers start a pinch and record their spacing as the baseline for Update's zoom
			// step.
			if(2 == UnityEngine.Input.touchCount)
			{
				isTouchMode_ = false;
				isPinchiMode_ = true;
				pinchDistance_ = UnityEngine.Vector3.Distance(UnityEngine.Input.touches[0].position, UnityEngine.Input.touches[1].position);
			}
			else
			{
				isTouchMode_ = true;
				isPinchiMode_ = false;
			}

			isInertia_ = false;
			
			prevPos_ = Util.GetTouchPosition2D();
			prevPos2_ = prevPos_;
			prevCnt_ = 0;

			// Runs one Update at once, so the new pinch or drag baseline takes effect in the same
			// frame.
			Update();
		}
		
		// タッチ終了
		public void TouchEnd(bool isInertia = true)
		{
			isTouchMode_ = false;
			isPinchiMode_ = false;

			isInertia_ = isInertia;
			if(isInertia)
			{
				// Older sample minus newer, so it points opposite the last movement; Update
				// negates it again when gliding. Under 5 px on both axes counts as a tap and
				// starts no glide.
				inertia_ = prevPos2_ - prevPos_;
				if(UnityEngine.Mathf.Abs(inertia_.x) < 5 && UnityEngine.Mathf.Abs(inertia_.y) < 5)
					isInertia_ = false;
			}
		}

		public void Update()
		{
			if(isPinchiMode_)
			{
				if(2 == UnityEngine.Input.touchCount)
				{
					float distance = UnityEngine.Vector3.Distance(UnityEngine.Input.touches[0].position, UnityEngine.Input.touches[1].position);
					// If the spacing shrinks by 100 px, d = 3 and the view zooms out; if it
					// spreads by 100 px, d = -3 and the view zooms in.
					float d =  (pinchDistance_ - distance) * 0.03f;
					if(0 < UnityEngine.Mathf.Abs(d))
					{
						camera.orthographicSize += d;
						if(camera.orthographicSize < MIN_OG_SIZE)
							camera.orthographicSize = MIN_OG_SIZE;
						else if(MAX_OG_SIZE < camera.orthographicSize)
							camera.orthographicSize = MAX_OG_SIZE;
					}
					
					pinchDistance_ = distance;
				}
				else
				{
					isPinchiMode_ = false;

					// Lifting one finger ends the pinch and resets the drag baseline to the
					// remaining touch, so panning resumes without a jump.
					prevPos_ = Util.GetTouchPosition();
					prevPos2_ = prevPos_;
					prevCnt_ = 0;
				}
			}
			else
			{
				// A second finger arriving mid-drag or mid-glide switches to pinch and cancels the
				// glide.
				if(2 == UnityEngine.Input.touchCount)
				{
					isTouchMode_ = false;
					isPinchiMode_ = true;
					isInertia_ = false;
					
					pinchDistance_ = UnityEngine.Vector3.Distance(UnityEngine.Input.touches[0].position, UnityEngine.Input.touches[1].position);
					
					return;
				}
				
				if(isTouchMode_)
				{
					UnityEngine.Vector2 pos = Util.GetTouchPosition2D();

					UnityEngine.Vector3 d = new UnityEngine.Vector3(pos.x, 0, pos.y) - new UnityEngine.Vector3(prevPos_.x, 0, prevPos_.y);
					// Screen y becomes world z and is doubled before the 45° turn about y.
					d.z *= 2;
					
					// 回転前提で値を比較
					d = UnityEngine.Quaternion.Euler(0, 45, 0) * d * (camera.orthographicSize / 360) / Util.ScreenScale();
					
					// The step was scaled by orthographicSize/360 and divided by ScreenScale, so
					// with size 3 and scale 1 a 36 px swipe moves 0.3 units.
					cameraTf_.position = cameraTf_.position + d * moveRate;
					RoundingPosition();
					
					prevCnt_ += UnityEngine.Time.deltaTime;
					// Advances the samples when the finger moved or 0.03 s passed, so a finger
					// held still before release leaves a zero difference and no glide.
					if(prevPos_ != pos || 0.03f <= prevCnt_)
					{
						prevPos2_ = prevPos_;
						prevPos_ = pos;
						prevCnt_ = 0;
					}
					
					return;
				}
				
				if(isInertia_)
				{
					UnityEngine.Vector3 d = new UnityEngine.Vector3(-inertia_.x, 0, -inertia_.y);
					d = UnityEngine.Quaternion.Euler(0, 45, 0) * d * (camera.orthographicSize / 360) / Util.ScreenScale();
					cameraTf_.position = cameraTf_.position + d * moveRate;
					RoundingPosition();

					// Decays by 10% per Update call; starting at 5 px, it stops after about 38
					// calls, once both parts fall under 0.1.
					inertia_ *= 0.9f;
					if(UnityEngine.Mathf.Abs(inertia_.x) < 0.1f && UnityEngine.Mathf.Abs(inertia_.y) < 0.1f)
						isInertia_ = false;
				}
			}
		}

		/// <summary>
		/// Applies Util.Rounding with the bounds from UpdateMoveRange to local x and z.
		/// </summary>
		public void RoundingPosition()
		{
			UnityEngine.Vector3 pos = cameraTf_.localPosition;
			pos.x = Util.Rounding(pos.x, minX_, maxX_);
			pos.z = Util.Rounding(pos.z, minZ_, maxZ_);
			cameraTf_.localPosition = pos;
		}
		
		public void WheelScroll()
		{
		}
	}
}
