/*
 * Drives a tornado prefab in a straight line from one tile to another, breaking each tile's entity
 * in turn. Init derives the step direction and the time between breaks. Activate spawns the prefab
 * and registers for per-frame Update calls, and Update moves it and breaks tiles on a timer. After
 * the last tile its particles stop and a coroutine tears it down four seconds later; a
 * level-unload message tears it down early.
 */
using System.Collections;
using System.Collections.Generic;
using FullSerializer;
using SollaVik;
using Zalvivo;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Events;
using Zalvivo.Interfaces;
using Zalvivo.Managers;
using Zalvivo.Sim;
using UnityEngine;

namespace Assets.Scripts.EventSystem.Events
{
    [fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
    public class TornadoEvent : EventBase, IUpdateableEvent
    {
        /// <summary>
        /// Counts down to the next breakdown; starting at 0 makes the first Update break fromTile
        /// at once.
        /// </summary>
        private float timer;
        private float interval;
        private GameObject tornado;
        private Point currentTile;
        private Point deltaPoint;
        private Vector3 deltaPosition;
        private bool tornadoDone = false;
        private Coroutine destroyRoutine;

        [SerializeField]
        public Point fromTile;
        [SerializeField]
        public Point toTile;
        [SerializeField]
        public float tornadoDuration = 5.0f;
        [SerializeField]
        public float BreakdownDuration = 5.0f;

        public override void Init(ModuleRefs modules, TimeLineEntry entry = null)
        {
            base.Init(modules, entry);
            this.timer = 0;

            // The tiles must share a column or row. For example, (2,3) to (2,7) over 5 seconds
            // gives step (0,1) and an interval of 5 / 4 = 1.25 s, so tiles y = 3 to 7 break at
            // about 0, 1.25, 2.5, 3.75 and 5 s.
            if (fromTile.x == toTile.x)
            {
                this.deltaPoint = new Point(0, System.Math.Sign(toTile.y - fromTile.y));
                this.interval = this.tornadoDuration / Mathf.Abs(toTile.y - fromTile.y);
            }
            else if (fromTile.y == toTile.y)
            {
                this.deltaPoint = new Point(System.Math.Sign(toTile.x - fromTile.x), 0);
                this.interval = this.tornadoDuration / Mathf.Abs(toTile.x - fromTile.x);
            }
            else
            {
                D.Err("tornado tiles not in line");
            }
        }

        public override void Activate()
        {
            GameObject tornadoPrefab = ResourceManager.LoadPrefab("Tornado");
            this.tornado = GameObject.Instantiate<GameObject>(tornadoPrefab);

			Messenger.AddListener<NLevelUnloading>(StopTornado);

            Vector3 gridPos = this.tornado.transform.position;
            modules.level.CurrentLevel.grid.ConvertRealCoordToWorldSpace(this.fromTile.x, this.fromTile.y, ref gridPos);
            this.tornado.transform.position = gridPos;
            this.tornado.SetActive(true);

            this.tornadoDone = false;

            // deltaPosition becomes a world-space velocity: the start-to-end distance divided by
            // tornadoDuration, so the prefab reaches toTile about when the last break happens.
            modules.level.CurrentLevel.grid.ConvertRealCoordToWorldSpace(this.toTile.x, this.toTile.y, ref this.deltaPosition);
            this.deltaPosition -= gridPos;
            this.deltaPosition /= this.tornadoDuration;

            this.currentTile = this.fromTile;

            // From here the event manager calls Update each frame until StopTornado removes it.
            this.modules.eventManager.AddToUpdate(this);
        }

        private void BreakDown(Point tile)
        {
            ICircuitEntityBehaviour entity;
            this.modules.entities.GetEntityAt<ICircuitEntityBehaviour>(tile, out entity);

            if (entity == null)
                return;

            entity.Data.Tags = TagsUtil.AddTag(entity.Data.Tags, EntityTags.BROKEN);

            var req = new Zalvivo.QRepairRequest();
            req.entity = entity;
            req.duration = this.BreakdownDuration;
            Messenger.Dispatch(req);
        }

        public void Update(float deltaTime)
        {
            if (this.tornado == null)
                return;

            // Movement continues after tornadoDone, so the fading tornado drifts on past toTile
            // until it is destroyed.
            this.tornado.transform.position += this.deltaPosition * deltaTime;
            if (tornadoDone)
                return;

            timer -= deltaTime;
            if (timer <= 0f)
            {
                // Adding the interval instead of resetting to it keeps breaks on schedule when a
                // frame overshoots.
                timer += interval;

                BreakDown(currentTile);
                
                // The current tile is broken before this check, so toTile itself is broken too.
                if (this.currentTile != this.toTile)
                    this.currentTile += this.deltaPoint;
                else
                {
					this.destroyRoutine = CoroutineHelper.instance.StartCoroutine (DestroyPrefab ());

                    ParticleSystem[] p = this.tornado.GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem ps in p)
                        ps.Stop();

                    this.tornadoDone = true;
                }
            }
        }

		private IEnumerator DestroyPrefab()
		{
			yield return new WaitForSeconds (4f);
			StopTornado ();
		}

		private void StopTornado(NLevelUnloading msg)
		{
			StopTornado ();
		}

		/// <summary>
		/// Called by both the delayed coroutine and the unload listener; it undoes what Activate
		/// set up.
		/// </summary>
		private void StopTornado()
		{
			this.modules.eventManager.RemoveFromUpdate (this);

			GameObject.Destroy (this.tornado);

			if (this.destroyRoutine != null)
			{
				CoroutineHelper.instance.StopCoroutine (this.destroyRoutine);
				this.destroyRoutine = null;
			}

			Messenger.RemoveListener<NLevelUnloading>(StopTornado);
		}
    }
}
