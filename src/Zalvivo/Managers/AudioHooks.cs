/*
 * Turns gameplay and UI messages from the Messenger into Fabric audio: one-shot sounds on entity
 * GameObjects, parameters on running loops, and volume fades on the SFX, ambience and level buses.
 * The constructor subscribes every handler, and most handlers do nothing unless isInLevel is set;
 * OnLevelLoaded sets it and OnLevelUnload clears it. Cables under tension are tracked in
 * tensionedCables, so each looping tension sound is started once and stopped once. Muting,
 * unmuting and the pause menu all go through TransitionSound, which runs one fade coroutine at a
 * time. That coroutine writes level, which the volume-saving code reads to decide whether the
 * current bus volumes may be saved.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

using SollaVik;
using Fabric;

using Zalvivo.Data;
using Zalvivo.UI;

namespace Zalvivo.Managers
{
	public class AudioHooks
	{
		/// <summary>
		/// Last rounded percentage seen by OnAdjusterChangeValue for non-binary adjusters, shared
		/// by all of them. A step sound plays only when it changes, and since it starts at 0, a
		/// first value that rounds to 0 stays silent.
		/// </summary>
		private int lastPowerValue;
		/// <summary>
		/// Last on/off state seen for binary adjusters. It starts false, so a first change to on
		/// plays Binary-On, while a first off plays nothing.
		/// </summary>
		private bool lastPowerValueBool;
		/// <summary>
		/// Set once the ambient loops are started in OnLevelLoaded and never cleared in this class,
		/// so those loops are started only on the first level load of this instance.
		/// </summary>
		private bool ambIsPlaying = false;

		/// <summary>
		/// Gate checked by most handlers: true from NLevelLoaded until NLevelBeforeUnloading.
		/// </summary>
		public bool isInLevel = false;
		
		/// <summary>
		/// Bus volumes that Transition scales by level. They are read from the controllers only
		/// while level is at 1, so a partly faded bus value is never stored as the target.
		/// </summary>
		public float SFXVolume = 1f;
		public float AmbVolume = 1f;
		/// <summary>
		/// Level bus volume saved by OnLevelUnload before it zeroes that bus, and set back by the
		/// next OnLevelLoaded without a fade.
		/// </summary>
		public float LevelsVolume = 1f;

		/// <summary>
		/// The running fade, and how far up it has brought the buses (1 at the saved volumes, 0
		/// silent). A new fade stops the running one; the volumes are saved only at 1.
		/// </summary>
		Coroutine transition;
		float level = 1f;

		/// <summary>
		/// Cables whose tension loop is currently playing. AddOverloadCable and RemoveOverloadCable
		/// keep it in step with the play and stop calls; 10 is only the initial capacity.
		/// </summary>
		List<GameObject> tensionedCables = new List<GameObject>(10);

		/// <summary>
		/// Registers each handler with the Messenger; every sound below is triggered from these
		/// callbacks.
		/// </summary>
		public AudioHooks ()
		{
			Messenger.AddListener<NPointerDown>(OnPointerDown);
			Messenger.AddListener<NPointerUp>(OnPointerUp);
			Messenger.AddListener<NPointerClick>(OnPointerClick);

			Messenger.AddListener<NGUIButtonClick>(OnGUIButtonClick);

			Messenger.AddListener<NPlacedEntity>(OnPlacedEntity);
			Messenger.AddListener<NRemovedEntity>(OnRemovedEntity);

			Messenger.AddListener<NEntityConnected>(OnConnectEntity);
			Messenger.AddListener<NEntityDisconnected>(OnDisconnectEntity);
			Messenger.AddListener<NEntityConnectedToCircuit>(OnConnectEntityToCircuit);
			Messenger.AddListener<NEntityDisconnectedFromCircuit>(OnDisconnectEntityFromCircuit);

			Messenger.AddListener<NToggledCircuitEntity>(OnPowerOnOffEntity);
			Messenger.AddListener<NBreakDownEntity>(OnBreakDownEntity);
			Messenger.AddListener<NOverloadedEntity>(OnOverloadedEntity);

			Messenger.AddListener<NTensionUpdated>(OnTensionUpdated);

			Messenger.AddListener<CSelectEntity>(OnSelectEntity);
			
			Messenger.AddListener<NProductionChanged>(OnProductionChanged);
			Messenger.AddListener<NConsumerHappinessChanged>(OnConsumerHappinessChanged);

			Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
			Messenger.AddListener<NLevelBeforeUnloading>(OnLevelUnload);

			Messenger.AddListener<NNotificationAppear>(OnEntityNotificationAppear);
			Messenger.AddListener<NNotificationDisappear>(OnEntityNotificationDisappear);
			Messenger.AddListener<NNotificationOpen>(OnEntityNotificationOpen);
			Messenger.AddListener<NNotificationClose>(OnEntityNotificationClose);

			Messenger.AddListener<CShowTextBox>(OnTutorialTextboxShow);

			Messenger.AddListener<NHouseWindowUpdated>(OnHouseWindowUpdated);
			
			Messenger.AddListener<NValueAdjusterChanged>(OnAdjusterChangeValue);

			Messenger.AddListener<NHzUpdated>(OnHzUpdated);
			
			Messenger.AddListener<NGameOver>(OnGameOver);

			Messenger.AddListener<NScoreUpdated>(OnScoreUpdated);
			Messenger.AddListener<NRepairJobUpdated>(OnRepairUpdate);
			Messenger.AddListener<NWeatherEffectsUpdated>(OnWeatherUpdated);
			Messenger.AddListener<NProgressUpdated>(OnProgressUpdated);
			Messenger.AddListener<NTriggerProgressAudio>(OnProgressTrigger);

			Messenger.AddListener<NEventCardOpen>(OnEventCardOpen);
			Messenger.AddListener<NEventCardClose>(OnEventCardClose);

			Messenger.AddListener<NEnterPanel>(OnEnterPanel);
			Messenger.AddListener<NExitPanel>(OnExitPanel);
			Messenger.AddListener<NNotEnoughCurrency>(OnNotEnoughCurrency);
			Messenger.AddListener<NUnlockLevelButton>(OnUnlockingLevelbutton);

			Messenger.AddListener<NFlashingWarning>(OnFlashingWarning);
		}

		#region Messenger Event Callbacks

		private void OnPointerDown(NPointerDown msg)
		{

		}

		private void OnPointerUp(NPointerUp msg)
		{

		}

		private void OnPointerClick(NPointerClick msg)
		{
		}

		private void OnPlacedEntity(NPlacedEntity msg)
		{
			if (!isInLevel) return;

			GameObject entityGo = msg.entity.gameObject;

			// Switches on the base type, so variants of one kind share a sound. Only cables,
			// consumers and producers play DropTile; every other type is silent.
			EntityType type = EntityTypeHelper.GetBaseType(msg.entity.Data.Type);
			switch(type)
			{
				case EntityType.BOMB:
					break;

				case EntityType.MOLE:
					break;

				case EntityType.BIRD:
					break;

				case EntityType.HUMAN:
					break;

				case EntityType.HOUSE:
					break;

				case EntityType.CABLE:
					{
						AudioManager.PlaySound("SFX/Tiles/DropTile", entityGo);
					}
					break;
				case EntityType.CONSUMER:
					{
						AudioManager.PlaySound("SFX/Tiles/DropTile", entityGo);
					}
					break;
				case EntityType.PRODUCER:
					{
						AudioManager.PlaySound("SFX/Tiles/DropTile", entityGo);
					}
					break;
			}
		}

		private void OnPowerOnOffEntity(NToggledCircuitEntity msg)
		{
			if (!isInLevel) return;

			EntityType type = EntityTypeHelper.GetBaseType(msg.entity.Data.Type);
			if (msg.status)
			{
				switch (type)
				{
					case EntityType.BOMB:
						break;

					case EntityType.MOLE:
						break;

					case EntityType.BIRD:
						break;

					case EntityType.HUMAN:
						break;

					case EntityType.HOUSE:
						break;

					case EntityType.CABLE:
						{
						}
						break;
					case EntityType.CONSUMER:
						{
						}
						break;
					case EntityType.PRODUCER:
						{
						}
						break;
				}
			}
			else
			{
				switch (type)
				{
					case EntityType.BOMB:
						break;

					case EntityType.MOLE:
						break;

					case EntityType.BIRD:
						break;

					case EntityType.HUMAN:
						break;

					case EntityType.HOUSE:
						break;

					case EntityType.CABLE:
						{
						}
						break;
					case EntityType.CONSUMER:
						{
						}
						break;
					case EntityType.PRODUCER:
						{
						}
						break;
				}
			}
		}

		private void OnConnectEntity(NEntityConnected msg)
		{
			if (!isInLevel) return;
		}

		private void OnDisconnectEntity(NEntityDisconnected msg)
		{
			if (!isInLevel) return;
		}

		private void OnConnectEntityToCircuit(NEntityConnectedToCircuit msg)
		{
			if (!isInLevel) return;

			// Only circuit pieces (cable, consumer, producer) play ConnectLine, and they play it
			// on their own GameObject.
			EntityType type = EntityTypeHelper.GetBaseType(msg.entity.Data.Type);
			GameObject entityGo = msg.entity.gameObject;
			switch(type)
			{
				case EntityType.BOMB:
					break;
				case EntityType.MOLE:
					break;
				case EntityType.BIRD:
					break;
				case EntityType.HUMAN:
					break;
				case EntityType.HOUSE:
					break;
				case EntityType.CABLE:
					{
						AudioManager.PlaySound("SFX/Tiles/ConnectLine", entityGo);
					}
					break;
				case EntityType.CONSUMER:
					{
						AudioManager.PlaySound("SFX/Tiles/ConnectLine", entityGo);
					}
					break;
				case EntityType.PRODUCER:
					{
						AudioManager.PlaySound("SFX/Tiles/ConnectLine", entityGo);
					}
					break;
			}
		}

		private void OnDisconnectEntityFromCircuit(NEntityDisconnectedFromCircuit msg)
		{
			if (!isInLevel) return;

			// Mirrors OnConnectEntityToCircuit with the DisconnectLine sound.
			EntityType type = EntityTypeHelper.GetBaseType(msg.entity.Data.Type);
			GameObject entityGo = msg.entity.gameObject;
			switch (type)
			{
				case EntityType.BOMB:
					break;
				case EntityType.MOLE:
					break;
				case EntityType.BIRD:
					break;
				case EntityType.HUMAN:
					break;
				case EntityType.HOUSE:
					break;
				case EntityType.CABLE:
					{
						AudioManager.PlaySound("SFX/Tiles/DisconnectLine", entityGo);
					}
					break;
				case EntityType.CONSUMER:
					{
						AudioManager.PlaySound("SFX/Tiles/DisconnectLine", entityGo);
					}
					break;
				case EntityType.PRODUCER:
					{
						AudioManager.PlaySound("SFX/Tiles/DisconnectLine", entityGo);
					}
					break;
			}
		}

		private void OnBreakDownEntity(NBreakDownEntity msg)
		{
			if (!isInLevel) return;

			// Breakdowns of circuit pieces play LineBroken; breakdowns of other types are silent.
			EntityType type = EntityTypeHelper.GetBaseType(msg.entity.Data.Type);
			GameObject entityGo = msg.entity.gameObject;

			switch (type)
			{
				case EntityType.BOMB:
					break;

				case EntityType.MOLE:
					break;

				case EntityType.BIRD:
					break;

				case EntityType.HUMAN:
					break;

				case EntityType.HOUSE:
					break;

				case EntityType.CABLE:
					{
						AudioManager.PlaySound("SFX/Tiles/LineBroken", entityGo);
					}
					break;
				case EntityType.CONSUMER:
					{
						AudioManager.PlaySound("SFX/Tiles/LineBroken", entityGo);
					}
					break;
				case EntityType.PRODUCER:
					{
						AudioManager.PlaySound("SFX/Tiles/LineBroken", entityGo);
					}
					break;
			}
		}

		private void OnOverloadedEntity(NOverloadedEntity msg)
		{
			if (!isInLevel) return;

			GameObject entityGo = msg.entity.gameObject;
			// An overload plays the break sound and then ends any tension loop on that cable.
			// RemoveOverloadCable does nothing if no loop was playing.
			AudioManager.PlaySound("SFX/Tiles/LineBroken", entityGo);
			RemoveOverloadCable(entityGo);
		}

		private void OnTensionUpdated(NTensionUpdated msg)
		{
			if (!isInLevel) return;

			GameObject entityGo = msg.entity.gameObject;

			// Any positive tension starts the loop once, because repeat calls are ignored by
			// AddOverloadCable, but the Tension parameter is still updated on every message. Zero
			// or a negative value stops the loop.
			if(msg.newvalue > 0)
			{
				AddOverloadCable(entityGo);
				Fabric.EventManager.Instance.SetParameter("SFX/Tiles/Tension", "Tension", msg.newvalue, entityGo);
			}
			else
			{
				RemoveOverloadCable(entityGo);
			}
			
		}

		private void OnRemovedEntity(NRemovedEntity msg)
		{
			if (!isInLevel) return;

			GameObject entityGo = msg.entity.gameObject;
			// Deleting an entity also stops its tension loop, so a removed cable leaves no loop
			// playing.
			AudioManager.PlaySound("SFX/Tiles/DeleteTile", entityGo);

			RemoveOverloadCable(entityGo);
		}

		private void OnSelectEntity(CSelectEntity msg)
		{
			if (!isInLevel) return;

			// Selections made by code rather than by the player make no sound.
			if (!msg.byUser)
				return;

			GameObject entityGo = msg.entity.gameObject;

			EntityType type = EntityTypeHelper.GetBaseType(msg.entity.Data.Type);
			switch (type)
			{
				case EntityType.BOMB:
					break;

				case EntityType.MOLE:
					break;

				case EntityType.BIRD:
					break;

				case EntityType.HUMAN:
					break;

				case EntityType.HOUSE:
					break;

				case EntityType.CABLE:
					{
						AudioManager.PlaySound("SFX/Tiles/DropTile", entityGo);
					}
					break;
				case EntityType.CONSUMER:
					{
						AudioManager.PlaySound("SFX/Tiles/DropTile", entityGo);
					}
					break;
				case EntityType.PRODUCER:
					{
						AudioManager.PlaySound("SFX/Tiles/DropTile", entityGo);
					}
					break;
			}
		}
		
		private void OnProductionChanged(NProductionChanged msg)
		{
			// This handler plays even outside a level.
			GameObject audioHolderGo = msg.entity.AudioHolder.gameObject;

			// Each generator gets its own scale. With production 50, hydro is sent 0.5, solar is
			// sent 5 and wind is sent 50. Other production types set nothing.
			EntityType type = EntityTypeHelper.GetProductionType(msg.entity.Data.Type);
			switch (type)
			{
				case EntityType.WATER:
					Fabric.EventManager.Instance.SetParameter("SFX/Generators/Hydro", "Production", msg.production / 100f, audioHolderGo);
					break;

				case EntityType.SUN:
					Fabric.EventManager.Instance.SetParameter("SFX/Generators/Solar", "Production", msg.production / 10f, audioHolderGo);
					break;

				case EntityType.WIND:
					Fabric.EventManager.Instance.SetParameter("SFX/Generators/Wind", "Production", msg.production, audioHolderGo);
					break;
			}
		}

		private void OnFlashingWarning(NFlashingWarning msg)
		{
			// Not gated by isInLevel; the sound plays on the warning's owner.
			AudioManager.PlaySound(
				"SFX/UI/Power Meter/Warning", msg.owner
			);
		}

		private void OnConsumerHappinessChanged(NConsumerHappinessChanged msg)
		{
			GameObject audioHolderGo = msg.entity.AudioHolder.gameObject;

			// The happiness value is passed unscaled, and this handler is not gated by isInLevel.
			Fabric.EventManager.Instance.SetParameter("SFX/UI/Notification/City-Status", "Happiness", msg.value, audioHolderGo);
		}
		
		private void OnNotEnoughCurrency(NNotEnoughCurrency msg)
		{
			// Played without a GameObject, and not gated by isInLevel.
			AudioManager.PlaySound("SFX/UI/Error");
		}

		private void OnLevelLoaded(NLevelLoaded msg)
		{
			isInLevel = true;
			// Cleared here as well as on unload, so each level starts with no tracked cables.
			tensionedCables.Clear();

			// Fades the SFX and ambience buses back in over 3 seconds, while the level bus jumps
			// straight to its saved volume on the next line.
			UnMuteSounds();

			AudioManager.ObjectReferences.SFXLevelsController.SetVolume(LevelsVolume);

			AudioManager.PlaySound("SFX/UI/Power Meter/Feedback");
			AudioManager.PlaySound("SFX/UI/Progress");

			if (!ambIsPlaying)
			{	
				AudioManager.PlaySound("Amb/General");

				AudioManager.PlaySound("Amb/Wind");
				AudioManager.PlaySound("Amb/Rain");
				AudioManager.PlaySound("Amb/Snow");

				ambIsPlaying = true;
			}
		}

		private void AddOverloadCable(GameObject go)
		{
			// The Contains check makes a second call for the same cable a no-op, so its loop is
			// never started twice.
			if (tensionedCables.Contains(go))
				return;

			// Add tension sound
			AudioManager.PlaySound("SFX/Tiles/Tension", go);
			tensionedCables.Add(go);
		}

		private void RemoveOverloadCable(GameObject go)
		{
			// The loop is stopped only for cables that were added, so stray stop calls from the
			// overload and removal handlers are harmless.
			if (!tensionedCables.Contains(go))
				return;

			// Remove tension sound
			AudioManager.StopSound("SFX/Tiles/Tension", go);
			tensionedCables.Remove(go);
		}

		private void OnLevelUnload(NLevelBeforeUnloading msg)
		{
			// Saves the level bus volume before zeroing it, so OnLevelLoaded can set it back.
			LevelsVolume = AudioManager.ObjectReferences.SFXLevelsController.Volume;
			AudioManager.ObjectReferences.SFXLevelsController.SetVolume(0f);

			isInLevel = false;
			MuteSounds();

			// Walks backwards because RemoveOverloadCable removes each entry from this same list.
			// With two cables, a forward loop would remove index 0, the second cable would shift
			// down to index 0, and the loop would then stop at i = 1, skipping it.
			for (int i = tensionedCables.Count - 1; i >= 0; --i)
			{
				GameObject entityGo = tensionedCables[i];
				RemoveOverloadCable(entityGo);
			}
			tensionedCables.Clear();
		}

		private void OnWeatherUpdated(NWeatherEffectsUpdated msg)
		{
			if (!isInLevel) return;

			// General plays no matter what
			float temperature = msg.weatherData.temperature + 20;
			float rainIntensity = msg.rainIntensity;
			float windIntensity = msg.windIntensity;
			float snowIntensity = msg.snowIntensity;
			bool windEnabled = msg.windEnabled;
			bool lightRainEnabled = msg.lightRainEnabled;
			bool heavyRainEnabled = msg.heavyRainEnabled;
			bool lightSnowEnabled = msg.lightSnowEnabled;
			bool heavySnowEnabled = msg.heavySnowEnabled;

			// Temperature is sent offset by 20, so a weather temperature of -5 sends 15.
			Fabric.EventManager.Instance.SetParameter(
				"Amb/General", "Temperature", temperature
			);

			// Effect will only play if weatherType is correct
			if (lightRainEnabled || heavyRainEnabled)
			{
				// Rain, wind and snow each send their intensity only while the matching flags are
				// on. Otherwise they send 0, which silences that loop even when the message
				// carries a nonzero intensity.
				Fabric.EventManager.Instance.SetParameter(
					"Amb/Rain", "Intensity", rainIntensity
				);
			}
			else
				Fabric.EventManager.Instance.SetParameter(
					"Amb/Rain", "Intensity", 0
				);

			if (windEnabled)
			{
				Fabric.EventManager.Instance.SetParameter(
					"Amb/Wind", "Intensity", windIntensity
				);
			}
			else
				Fabric.EventManager.Instance.SetParameter(
					"Amb/Wind", "Intensity", 0
				);

			if (lightSnowEnabled || heavySnowEnabled)
			{
				Fabric.EventManager.Instance.SetParameter(
					"Amb/Snow", "Intensity", snowIntensity
				);
			}
			else
				Fabric.EventManager.Instance.SetParameter(
					"Amb/Snow", "Intensity", 0
				);

		}

		private void OnHouseWindowUpdated(NHouseWindowUpdated msg)
		{
			if (!isInLevel) return;

			GameObject go = msg.entity.gameObject;
			// A percentage of 0.99 plays nothing, while 1 or more plays the positive popup on each
			// such update.
			if(msg.percentage >= 1)
			{
				AudioManager.PlaySound("SFX/UI/Notification/Popup/Positive", go);
			}
		}

		private void OnRepairUpdate(NRepairJobUpdated msg)
		{
			if (!isInLevel) return;

			GameObject go = msg.entity.gameObject;
			// BEGIN starts the in-progress loop on the entity, and END stops it. Both play the
			// click, and any other status is silent.
			switch (msg.status)
			{
				case GenericStatus.BEGIN:
					AudioManager.PlaySound("SFX/UI/Notification/Repair-Click");
					AudioManager.PlaySound("SFX/UI/Notification/Repair-In-Progress", go);
					break;
				case GenericStatus.END:
					// Stopped by event name alone, without the entity's GameObject, before the
					// closing click.
					AudioManager.StopSound("SFX/UI/Notification/Repair-In-Progress");
					AudioManager.PlaySound("SFX/UI/Notification/Repair-Click");
					break;
			}
		}

		private void OnHzUpdated(NHzUpdated msg)
		{
			if (!isInLevel) return;

			// Hz is divided by 10, so 50 Hz sends 5.
			Fabric.EventManager.Instance.SetParameter("SFX/UI/Power Meter/Feedback", "Hz", msg.hz / 10f);
		}

		private void OnGameOver(NGameOver msg)
		{
			// Not gated by isInLevel; only wins make a sound.
			switch (msg.status)
			{
				case GenericStatus.WON:
					// Exactly 3 stars plays the perfect jingle, and any other count plays the
					// normal one. Both reset the Progress parameter to 0 before stopping that
					// loop.
					switch (msg.stars)
					{
						case 3: 
							// WIN! but like... perfectly!
							{
								AudioManager.PlaySound("SFX/UI/Level-Completed-Perfect");
								Fabric.EventManager.Instance.SetParameter("SFX/UI/Progress", "Value", 0);
								AudioManager.StopSound("SFX/UI/Progress");
							}
							break;
						default:
							// Normal Win
							{
								AudioManager.PlaySound("SFX/UI/Level-Completed");
								Fabric.EventManager.Instance.SetParameter("SFX/UI/Progress", "Value", 0);
								AudioManager.StopSound("SFX/UI/Progress");
							}
							break;
					}
					break;
				case GenericStatus.LOST:
					{}
					break;
			}
		}

		private void OnScoreUpdated(NScoreUpdated msg)
		{

		}

		private void OnProgressUpdated(NProgressUpdated msg)
		{
			
		}

		private void OnProgressTrigger(NTriggerProgressAudio msg)
		{
			if (!isInLevel) return;

			// The progress value is passed through unscaled.
			Fabric.EventManager.Instance.SetParameter("SFX/UI/Progress", "Value", msg.value);
		}

		private void OnGUIButtonClick(NGUIButtonClick msg)
		{
			// Every GUI button click plays this sound, in or out of a level.
			AudioManager.PlaySound("SFX/UI/Click");
		}

		private void OnAdjusterChangeValue(NValueAdjusterChanged msg)
		{
			if (!isInLevel) return;

			if (msg.binary)
			{
				// Only a value of exactly 1 counts as on, so 0.5 counts as off.
				bool power = msg.value == 1;

				if(lastPowerValueBool != power)
				{
					lastPowerValueBool = power;

					if (power)
						AudioManager.PlaySound("SFX/UI/Power Setting/Binary-On");
					else
						AudioManager.PlaySound("SFX/UI/Power Setting/Binary-Off");
				}
			}
			else
			{
				// Steps are counted in hundredths: 0.504 rounds to 50 and 0.506 to 51, so moving
				// between them plays one step.
				int roundedPower = Mathf.RoundToInt(msg.value * 100);

				if(lastPowerValue != roundedPower)
				{
					lastPowerValue = roundedPower;

					AudioManager.PlaySound("SFX/UI/Power Setting/Steps");
				}
			}
		}

		private void OnEntityNotificationAppear(NNotificationAppear msg)
		{
			if (!isInLevel) return;

			GameObject entityGo = msg.entity.gameObject;

			// Appearing notifications play the negative popup on their entity.
			AudioManager.PlaySound("SFX/UI/Notification/Popup/Negative", entityGo);

		}

		private void OnEntityNotificationDisappear(NNotificationDisappear msg)
		{
			if (!isInLevel) return;
		}

		private void OnEntityNotificationOpen(NNotificationOpen msg)
		{
			if (!isInLevel) return;

			GameObject entityGo = msg.entity.gameObject;

			AudioManager.PlaySound("SFX/UI/Notification/Popup/Open", entityGo);
		}

		private void OnEntityNotificationClose(NNotificationClose msg)
		{

		}

		private void OnTutorialTextboxShow(CShowTextBox msg)
		{
			if (!isInLevel) return;

			// Plays a tick for each tutorial text box shown during a level.
			AudioManager.PlaySound("SFX/UI/Tick 1");
		}

		private void OnEventCardOpen(NEventCardOpen msg)
		{
		}

		private void OnEventCardClose(NEventCardClose msg)
		{

		}

		private void OnEnterPanel(NEnterPanel msg)
		{
			// Only the pause menu changes audio; other panel types are ignored.
			switch(msg.type)
			{
				case UIPanelType.MENU_PAUSE:
					{
						// Pause saves the current volumes for OnExitPanel, unless a fade has them
						// away from the saved ones, then drops both buses to 0 at once.
						if (level >= 1f)
						{
							SFXVolume = AudioManager.ObjectReferences.SFXController.Volume;
							AmbVolume = AudioManager.ObjectReferences.AmbController.Volume;
						}

						TransitionSound(level, 0, 0f);
					}
					break;
			}
		}

		private void OnExitPanel(NExitPanel msg)
		{
			switch (msg.type)
			{
				case UIPanelType.MENU_PAUSE:
					{
						// With a duration of 0, the saved volumes are restored on the first frame.
						TransitionSound(0, 1, 0.0f);
					}
					break;
			}
		}

		private void OnUnlockingLevelbutton(NUnlockLevelButton msg)
		{
			// The sequence is turned into a 1-based suffix: 0 gives "SFX/UI/Level-Unlock_01", 2
			// gives "_03", and 9 gives "_010".
			AudioManager.PlaySound("SFX/UI/Level-Unlock_0" + (msg.sequence + 1));
		}

		#endregion

		private void MuteSounds()
		{
			// If a fade had stopped at level 0.4 with SFXVolume 0.8, the bus would read 0.32.
			// Skipping the save below 1 keeps the next fade-in aiming at 0.8.
			if (level >= 1f)
			{
				SFXVolume = AudioManager.ObjectReferences.SFXController.Volume;
				AmbVolume = AudioManager.ObjectReferences.AmbController.Volume;
			}

			// The current volumes are captured first (unless a fade or pause has the buses away
			// from them) so UnMuteSounds can fade back to them. The fade out takes 1.2 seconds.
			TransitionSound(level, 0, 1.2f);
		}

		private void UnMuteSounds()
		{
			// No fade starts when both saved volumes are below 0.01. For example, SFX 0.005 with
			// Amb 0 skips, but SFX 0.005 with Amb 0.5 fades in.
			if (SFXVolume < 0.01 && AmbVolume < 0.01)
				return;

			// Fades in over 3 seconds to the volumes saved by the last MuteSounds or pause.
			TransitionSound(0, 1, 3);
		}

		private void TransitionSound(float start, float end, float duration)
		{
			// Stopping the previous fade first means only one coroutine writes level and the bus
			// volumes. The fade runs on the CoroutineHelper singleton because this plain class
			// cannot start coroutines itself.
			if (transition != null) MonoSingleton<CoroutineHelper>.instance.StopCoroutine(transition);
			transition = MonoSingleton<CoroutineHelper>.instance.StartCoroutine(Transition(start, end, duration));
		}

		IEnumerator Transition(float start, float end, float duration)
		{
			float t = 0.0f;
			// level is written every frame, so an interrupted fade leaves it where it stopped.
			// Callers that pass level as start continue from there instead of jumping.
			while (t < 1.0f)
			{
				// For 1.2 s at 60 fps, t grows by about 0.014 per frame and finishes in about 72
				// frames. With a duration of 0 and a positive deltaTime, the step is positive
				// infinity, which the clamp turns into 1.
				t += Time.deltaTime / duration;
				if (t >= 1.0f)
					t = 1.0f;

				level = Mathf.Lerp(start,end , t);
				// Each bus fades between silence and its own saved volume.
				AudioManager.ObjectReferences.SFXController.SetVolume(level * SFXVolume);
				AudioManager.ObjectReferences.AmbController.SetVolume(level * AmbVolume);
				// Waits one frame between volume steps.
				yield return null;
			}
		}

		private void Log(string msg)
		{
		}
	}
}
