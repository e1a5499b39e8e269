/*
 * Drives one paddle. Update expires timed power-ups and picks a target position from the mouse,
 * touch, keyboard, a bot, or by mirroring the other paddle; FixedUpdate then eases the paddle
 * toward that target. Positions are fractions of the field width, 0 at the left bound and 1 at the
 * right. Active power-ups live in three parallel lists that share one index and are ordered by
 * definition priority. Adding or removing a power-up updates the inverted, mirror, frozen and
 * scale state, then SetChildrens rebuilds sprites, shader flags and the bumper layout. Setup must
 * run first to set the side, control type and speed.
 */
using UnityEngine;
using System.Collections.Generic;

public class Paddle : MonoBehaviour {

	public Transform shaft;
	public SpriteRenderer shaftSpr;
	public Transform leftBumper_T;
	public SpriteRenderer leftBumper;
	public Transform rightBumper_T;
	public SpriteRenderer rightBumper;
	public Transform leftThruster_T;
	public SpriteRenderer leftThruster;
	public Transform rightThruster_T;
	public SpriteRenderer rightThruster;

	public Sprite spr_bottom_thruster;
	public Sprite spr_top_thruster;

	public Color col_shaft = Color.red;
	public Color col_sides = Color.blue;

	public Sprite	spr_normal_leftbumper;
	public Sprite	spr_inv_leftbumper;
	public Sprite 	spr_normal_rightbumper;
	public Sprite 	spr_inv_rightbumper;
	public Sprite	spr_normal_shaft;
	public Sprite	spr_inv_shaft;

	private bool top = false;


	/// <summary>
	/// Parallel lists: entry i of PowerUp, PowerUp_StartedAt and PowerUp_Duration describe the same
	/// power-up, so every insert or removal must touch all three at the same index.
	/// </summary>
	public List<string>	PowerUp	= new List<string>();
	public List<float>PowerUp_StartedAt = new List<float>();
	public List<float>  PowerUp_Duration = new List<float>();
	
	public bool inverted = false;

	public ParticleSystem	invertedEffect;

	public bool frozen = false;

	public bool mirror = false;

	/// <summary>
	/// Defaults used only until Setup replaces them from Definitions.MainControl.
	/// </summary>
	float speed_scale = 2;
	float speed_init = 14;
	/// <summary>
	/// Shaft width multiplier; Wide multiplies it by its mod and Short divides by it, and removal
	/// applies the inverse.
	/// </summary>
	public float scale = 1;

	public bool IsTop()
	{
		return top;
	}

	void OnEnable()
	{
		EventController.PowerupActivated += HandlePowerupActivated;
		SetChildrens();
	}

	void OnDisable()
	{
		EventController.PowerupActivated -= HandlePowerupActivated;
		if(invertedEffect != null)
		{
			GameController.SoftReturnEffect (invertedEffect);
			invertedEffect = null;
		}
	}
	void OnDestroy()
	{
		if(invertedEffect != null)
		{
			GameController.ReturnEffect (invertedEffect);
			invertedEffect = null;
		}
	}

	/// <summary>
	/// Returns 0 when the power-up is absent, otherwise the number of stacked entries with that
	/// name.
	/// </summary>
	public int GetPowerupCount(string powerup)
	{
		if(PowerUp.Contains(powerup))
		{
			int count = 0;
			for(int i = 0; i < PowerUp.Count; i++)
			{
				if(PowerUp[i] == powerup)
					count ++;
			}

			return count;
		}
		return 0;
	}

	protected void RemovePowerups(string powerup)
	{
		// Walks backward so each removal shifts only entries already visited.
		for(int i = PowerUp.Count-1; i >= 0; i--)
		{
			if(PowerUp[i] == powerup)
				RemovePowerupAt(i);
		}
	}

	public void RemovePowerups()
	{
		for(int i = PowerUp.Count-1; i >= 0; i--)
		{
			RemovePowerupAt(i);
		}
	}
	
	void RemovePowerupAt(int i)
	{
		// An out-of-range index is a no-op.
		if(i >= 0 && i < PowerUp.Count)
		{
			string powerupname = PowerUp[i];
			PowerUp_Duration.RemoveAt(i);
			PowerUp.RemoveAt(i);
			PowerUp_StartedAt.RemoveAt(i);


			//reset power-up
			if(powerupname == "Attract" || powerupname == "Freeze" || powerupname == "Mirror")
			{
				// Flags are recomputed from what remains rather than cleared, so a second stacked
				// Attract, Freeze or Mirror keeps its effect. Example: two Freeze entries, one
				// expires, and frozen stays true.
				mirror = PowerUp.Contains("Mirror");
				inverted = PowerUp.Contains("Attract");
				frozen = PowerUp.Contains ("Freeze");
				SetChildrens();
			}
			else if (powerupname == "Wide")
			{
				PowerupDefinition pdef = Definitions.GetPowerup("Wide");
				// Undoes the multiply applied on activation. With a mod of 1.5, scale goes 1 to
				// 1.5 on pickup and back to 1 here.
				scale /= pdef.mod;
				SetChildrens();
			} 
			else if (powerupname == "Short")
			{
				PowerupDefinition pdef = Definitions.GetPowerup("Short");
				scale *= pdef.mod;
				SetChildrens();

			}

			EventController.OnPowerupDone(powerupname, this);
		}
	}

	void HandlePowerupActivated (string powerup, float duration, Paddle paddle)
	{

		//do something if this paddle collected the powerup
		if(paddle == this)
		{
			if(!IsTop()){
				GameServices.TriggerAchivement("collect" + powerup.ToLower());
			}else{
				if(powerup == "Freeze"){
					GameServices.TriggerAchivement("getfrozen");
				}
			}

			// A zero or negative duration records no power-up; only the achievement above is
			// triggered.
			if(duration > 0)
			{
				PowerupDefinition pdef = Definitions.GetPowerup(powerup);

				//if powerup does not stack, remove the active ones of the same kind
				if(!pdef.stack)
				{
					RemovePowerups(powerup);
				}
				
				//remove all powerups in the defintion's remove list
				for(int i = 0; i < pdef.removes.Count; i++)
				{
					// The removes list is applied to both paddles, so a pickup can cancel effects
					// on the opponent.
					GameController.GetPlayerA().RemovePowerups(pdef.removes[i]);
					GameController.GetPlayerB().RemovePowerups(pdef.removes[i]);
				}

				//add powerup to list
				PowerupDefinition	existingDef = null;
				int pi = 0;
				// Finds the insertion index: stops before the first entry with lower priority, or
				// before an equal-priority entry whose remaining time is at least the definition's
				// time. Example: entries [prio 2, prio 1 with 3s left] and a new prio 1 with time
				// 5 give index 2, after both.
				for(pi = 0; pi < PowerUp.Count; pi++)
				{
					existingDef = Definitions.GetPowerup(PowerUp[pi]);
					if(pdef.priority > existingDef.priority)
					{
						
						
						break;
					}
					else if(pdef.priority == existingDef.priority)
					{
						float rem = PowerUp_Duration[pi] - (GameController.GetTime() - PowerUp_StartedAt[pi]);
						
						if(rem >= pdef.time)
						{
							break;
						}
					}
				}
				
				
				//add unique powerup components
				PowerUp.Insert(pi, powerup);
				PowerUp_StartedAt.Insert(pi, GameController.GetTime());
				PowerUp_Duration.Insert(pi, duration);
				
				
				
				if(powerup == "Attract")
				{
					inverted = true;
					SetChildrens();
				}
				else if (powerup == "Mirror")
				{
					mirror = true;
					SetChildrens();
				}
				else if (powerup == "Freeze")
				{
					frozen = true;
					SetChildrens();
				}
				else if (powerup == "Wide")
				{
					scale *= pdef.mod;
					SetChildrens();
				}
				else if (powerup == "Short")
				{
					scale /= pdef.mod;
					SetChildrens();
				}
			}
		}
	}

	/// <summary>
	/// Target position as a field fraction; 0.5 is the centre.
	/// </summary>
	float target = 0.5f;
	public float GetCurrentPosition()
	{
		// Maps world x to a fraction of the field width. With bounds -10 and 10, x = 5 gives 0.75;
		// SetCurrentPosition applies the inverse.
		return (transform.position.x - GameController.GetTopLeftBounds().x) / (GameController.GetBottomrRightBounds().x - GameController.GetTopLeftBounds().x);
	}

	float GetPositionAt(float x)
	{
		return (x - GameController.GetTopLeftBounds().x) / (GameController.GetBottomrRightBounds().x - GameController.GetTopLeftBounds().x);
	}

	public void SetCurrentPosition(float pos, bool set_target = false)
	{
		Vector3 newpos = transform.position;
		newpos.x = pos * (GameController.GetBottomrRightBounds().x - GameController.GetTopLeftBounds().x) + GameController.GetTopLeftBounds().x;
		transform.position = newpos;

		if(set_target)
		{
			target = pos;
		}
	}

	public void ResetPosition()
	{
		target = 0.5f;
		SetCurrentPosition(0.5f);
	}

	float GetSpeed()
	{
		// Per-FixedUpdate step in field fractions, growing with the level. With the field defaults
		// and level 3: 0.00075·14 + 0.00075·3·2 = 0.015.
		return ((0.15f / 200) * speed_init) + (((0.15f / 200)) * GameController.GetCurrentLevel() * speed_scale);
	}

	public void Setup(PaddleControlType controls, bool istop)
	{
		top = istop;
		controlDefs = controls;
		speed_scale = Definitions.MainControl.paddle_speed_scale;
		speed_init = Definitions.MainControl.paddle_speed_init;

		SetChildrens();
	}

	void Update()
	{
		if(GameController.IsPaused())
		{
			return;
		}
		

		//check powerup
		for(int i = PowerUp.Count -1; i>= 0; i--)
		{
			// Expiry is strictly after the duration, measured on GameController's clock. The
			// backward loop keeps indices valid while entries are removed.
			if(GameController.GetTime() - PowerUp_StartedAt[i] > PowerUp_Duration[i])
			{
				RemovePowerupAt(i);
			}
		}

		float pos = GetCurrentPosition();

		//controls
		if(PowerUp.Contains("Mirror")) {
			// While Mirror is active, the paddle copies the other player's paddle: the top one
			// follows player A, the bottom one follows player B.
			if(IsTop())
			{
				target = GameController.GetPlayerA().GetCurrentPosition();
			}
			else
			{
				target = GameController.GetPlayerB().GetCurrentPosition();
			}
		} 
		else if (controlDefs == PaddleControlType.CURSOR) {

			if(Input.GetMouseButton(0))
			{
				// Screen pixels are shifted to the screen centre, divided by
				// PixelPerfect.ScreenScale into world units, then normalised. Touch is checked
				// after the mouse, so a touch overrides it.
				target = ((Input.mousePosition.x - (Screen.width * .5f)) / PixelPerfect.ScreenScale - GameController.GetTopLeftBounds().x ) / (GameController.GetBottomrRightBounds().x - GameController.GetTopLeftBounds().x);
			}
			if(Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				target = ((touch.position.x - (Screen.width * .5f)) / PixelPerfect.ScreenScale - GameController.GetTopLeftBounds().x ) / (GameController.GetBottomrRightBounds().x - GameController.GetTopLeftBounds().x);
			}
		}
		else if (controlDefs == PaddleControlType.KEYBOARD)
		{
			if(top)
			{
				if(Input.GetKey(Definitions.Settings.Key_PlayerBRight))
				{
					// Sets the target 10 steps ahead of the current position, clamped to the
					// field. When both keys are held, the left key wins because it is checked
					// second.
					target = Mathf.Clamp01(pos + (GetSpeed() * 10));
				}
				if(Input.GetKey(Definitions.Settings.Key_PlayerBLeft))
				{
					target = Mathf.Clamp01(pos - (GetSpeed() * 10));
				}
			}
			else
			{
				if(Input.GetKey(Definitions.Settings.Key_PlayerARight))
				{
					target = Mathf.Clamp01(pos + (GetSpeed() * 10));
				}
				if(Input.GetKey(Definitions.Settings.Key_PlayerALeft))
				{
					target = Mathf.Clamp01(pos - (GetSpeed() * 10));
				}
			}
		}
		else if (controlDefs == PaddleControlType.EASYBOT)
		{
			Ball closest = GameController.GetClosestBall(this.gameObject);
			// Chases the closest ball only if it moves upward and is above 65% of the field height
			// from the bottom. The target leads by a small multiple of the ball's horizontal
			// velocity and adds the current random offset.
			if(closest.physics.velocity.y > 0 && ((closest.transform.position.y - GameController.GetBottomrRightBounds().y) / (GameController.GetTopLeftBounds().y - GameController.GetBottomrRightBounds().y)) > 0.65f)
			{
				target = Mathf.Clamp01((closest.transform.position.x - GameController.GetTopLeftBounds().x) / (GameController.GetBottomrRightBounds().x - GameController.GetTopLeftBounds().x) + (closest.physics.velocity.x * 0.0001f) + randomizer_bot);
			}
			else
			{
				// Otherwise heads for the nearest power-up on this paddle's side, by squared
				// distance, or returns to the centre when there is none.
				var powerups = GameController.GetPowerupsInGame(IsTop());
				float closedist = float.MaxValue;
				int c = -1;
				float d = 0;
				for(int i = 0; i < powerups.Count; i++)
				{
					d = (powerups[i].transform.position - transform.position).sqrMagnitude;
					if(d < closedist)
					{
						closedist = d;
						c = i;
					}
				}
				
				if(c == -1)
				{
					target = (0.5f) + randomizer_bot;
				}
				else
				{
					target = GetPositionAt(powerups[c].transform.position.x) + randomizer_bot;
				}
			}
		} 
		else if (controlDefs == PaddleControlType.HARDBOT)
		{
			Ball closest = GameController.GetClosestBall(this.gameObject);
			// Same as the easy bot, but it reacts from half the field height and leads the ball
			// with five times the velocity factor.
			if(closest.physics.velocity.y > 0 && ((closest.transform.position.y - GameController.GetBottomrRightBounds().y) / (GameController.GetTopLeftBounds().y - GameController.GetBottomrRightBounds().y)) > 0.5f)
			{
				target = Mathf.Clamp01((closest.transform.position.x - GameController.GetTopLeftBounds().x) / (GameController.GetBottomrRightBounds().x - GameController.GetTopLeftBounds().x) + (closest.physics.velocity.x * 0.0005f) + randomizer_bot);
			}
			else
			{
				var powerups = GameController.GetPowerupsInGame(IsTop());
				float closedist = float.MaxValue;
				int c = -1;
				float d = 0;
				for(int i = 0; i < powerups.Count; i++)
				{
					d = (powerups[i].transform.position - transform.position).sqrMagnitude;
					if(d < closedist)
					{
						closedist = d;
						c = i;
					}
				}
				
				if(c == -1)
				{
					target = 0.5f + randomizer_bot;
				}
				else
				{
					target = GetPositionAt(powerups[c].transform.position.x) + randomizer_bot;
				}
			}
		}

		//move
		if(pos < target)
			c_Right = true;
		else c_Right = false;

		if(pos > target)
			c_Left = true;
		else c_Left = false;
	}
	
	void FixedUpdate()
	{
		if(GameController.IsPaused())
		{
			return;
		}

		if(PowerUp.Contains("Freeze"))
		{
			return;
		}
		
		// The two flags are never both true, so this moves only when the position differs from the
		// target.
		if(c_Left ^ c_Right)
		{
			
			float newpos = GetCurrentPosition();

			//move slower when closer to target
			float delta = Mathf.Abs(newpos - target);
			// Eases in near the target: the step is the smallest of the speed, delta and 2·delta².
			// With delta 0.05 and speed 0.015 the step is 0.005; with delta 0.4 it is capped at
			// 0.015.
			float movbase = Mathf.Min(GetSpeed(), Mathf.Min(delta, (delta * delta) * 2.0f));
			

			//move towards target
			if(c_Left)
				newpos -= movbase;
			else if(c_Right)
				newpos += movbase;
			
			SetCurrentPosition(newpos);
		}

		if(controlDefs == PaddleControlType.EASYBOT || controlDefs == PaddleControlType.HARDBOT)
		{
			// Every 33 FixedUpdates the bot draws a new aim offset, within ±0.15 for the easy bot
			// and ±0.075 for the hard bot.
			randomizer_bot_i ++;
			if(randomizer_bot_i > 32)
			{
				randomizer_bot_i = 0;
				if(controlDefs == PaddleControlType.EASYBOT)
				{
					randomizer_bot = RandomController.GetFloat(0.15f, -0.15f);
					
				}		
				else
				{
					randomizer_bot = RandomController.GetFloat(0.075f, -0.075f);
				}
			}
		}
	}
	
	public void SetChildrens()
	{
		// The _Frozen shader flag is shown for both Freeze and Mirror.
		leftBumper.material.SetFloat("_Frozen", frozen || mirror ? 1 : 0);
		rightBumper.material.SetFloat("_Frozen", frozen || mirror ? 1 : 0);
		shaftSpr.material.SetFloat("_Frozen", frozen || mirror ? 1 : 0);
		leftThruster.material.SetFloat("_Frozen", frozen || mirror ? 1 : 0);
		rightThruster.material.SetFloat("_Frozen", frozen || mirror ? 1 : 0);

		if(inverted)
		{
			leftBumper.sprite = spr_inv_leftbumper;
			rightBumper.sprite = spr_inv_rightbumper;
			shaftSpr.sprite = spr_inv_shaft;
			// The AttractActive effect is spawned once, parented to the paddle, and given back
			// when Attract ends.
			if(invertedEffect == null)
			{
				invertedEffect = GameController.ShowEffect ("AttractActive", Vector3.zero, transform, false);
			}
		}
		else
		{
			leftBumper.sprite = spr_normal_leftbumper;
			rightBumper.sprite = spr_normal_rightbumper;
			shaftSpr.sprite = spr_normal_shaft;
			if(invertedEffect != null)
			{
				GameController.SoftReturnEffect (invertedEffect);
				invertedEffect = null;
			}
		}

		leftBumper.material.SetColor("_Color", col_sides);
		rightBumper.material.SetColor("_Color", col_sides);
		shaftSpr.material.SetColor("_Color", col_shaft);
		
		// This local shadows the scale field, so the field is read as this.scale.
		Vector3 scale = shaft.localScale;
		scale.x = this.scale;
		shaft.localScale = scale;
		
		Vector3 lbpos = leftBumper_T.localPosition;
		// Bumpers sit 22 units per unit of scale from the centre, and thrusters 6 units inward of
		// them. At scale 1.5, bumpers are at ±33 and thrusters at ±27.
		lbpos.x = shaft.localScale.x * -22f;
		leftBumper_T.localPosition = lbpos;
		
		Vector3 rbpos = rightBumper_T.localPosition;
		rbpos.x = shaft.localScale.x * 22f;
		rightBumper_T.localPosition = rbpos;

		Vector3 ltpos = leftThruster_T.localPosition;
		ltpos.x = shaft.localScale.x * -22f + 6f;
		// Thrusters of the top paddle sit above the shaft, use the top sprite and are flipped 180°
		// about x.
		if(top)
		{
			ltpos.y = 4.5f;
			leftThruster.sprite = spr_top_thruster;
		} else {
			ltpos.y = -4.5f;
			leftThruster.sprite = spr_bottom_thruster;
		}
		leftThruster_T.localPosition = ltpos;
		
		Vector3 rtpos = rightThruster_T.localPosition;
		rtpos.x = shaft.localScale.x * 22f - 6f;
		if(top)
		{
			rtpos.y = 4.5f;
			rightThruster.sprite = spr_top_thruster;
		} else {
			rtpos.y = -4.5f;
			rightThruster.sprite = spr_bottom_thruster;
		}
		rightThruster_T.localPosition = rtpos;

		Vector3 eulers = Vector3.zero;
		if(top)
		{
			eulers.x = 180;
		}
		else
		{
			eulers.x = 0;
		}
		Quaternion quat = Quaternion.Euler(eulers);

		leftThruster_T.localRotation = quat;
		rightThruster_T.localRotation = quat;
	}


	int randomizer_bot_i = 0;
	float randomizer_bot = 0;
	
	/// <summary>
	/// Written by Update and read by FixedUpdate, which carries the move request between the two
	/// loops.
	/// </summary>
	public bool c_Left = false;
	public bool c_Right = false;

	
	public PaddleControlType controlDefs;
}
