/*
 * Runs timed repairs of board entities. A repair request asks for the number of available workers,
 * spends one worker, tags the entity as under construction and takes a job from a small pool.
 * Update counts each active job down with HyperTime; a job is despawned once its progress reaches
 * 1. The pool's despawn callback then finishes the repair and announces the end. Unloading a level
 * despawns every active job at once, so those repairs also complete. Dispose removes the two
 * message listeners added by the constructor.
 */
using UnityEngine;
using SollaVik;
using Zalvivo.Interfaces;
using Zalvivo.Data;
 
namespace Zalvivo.Managers
{
    public class EntityRepairer
    {
        ObjectPool<RepairJob> jobs;

        QCurrencyAvailable availableWorker;
        CUpdateCurrency updateWorker;


        public EntityRepairer()
        {
            jobs = new ObjectPool<RepairJob>(5, true);
            jobs.Fill();
            // Every despawn runs FinishRepairJob, whether the job completed in Update or was cut
            // short by FinishAllRepairJobs.
            jobs.OnDespawned = FinishRepairJob;

            availableWorker = new QCurrencyAvailable { type = CurrencyType.WORKER };
            updateWorker = new CUpdateCurrency { type = CurrencyType.WORKER, amount = 1 };

            Messenger.AddListener<QRepairRequest>(OnRepairRequest);
            Messenger.AddListener<NLevelUnloading>(OnUnloadLevel);
        }

        public void Dispose()
        {
            Messenger.RemoveListener<QRepairRequest>(OnRepairRequest);
            Messenger.RemoveListener<NLevelUnloading>(OnUnloadLevel);
        }

        public void Update()
        {
            for(int i = jobs.Actives.Count - 1; i >= 0; --i)
            {
                RepairJob job = jobs.Actives[i];
                job.remainingTime -= HyperTime.deltaTime;
                // Progress is the fraction of the duration that has passed; for example, a
                // duration of 4 with 1 remaining gives 0.75.
                job.progress = 1f - (job.remainingTime / job.duration);

                if (job.progress >= 1f) jobs.Despawn(job);
            }
        }

        public bool IsRepairing(IGameEntityBehaviour entity)
        {
            for (int i = jobs.Actives.Count - 1; i >= 0; --i)
            {
                RepairJob job = jobs.Actives[i];
                if (job.entity == entity) return true;
            }

            return false;
        }

        void OnRepairRequest(QRepairRequest request)
        {
            // The amount is reset before the query is dispatched, so if no listener answers, the
            // request is refused as having no workers.
            availableWorker.amount = 0;
            Messenger.Dispatch(availableWorker);

            if (availableWorker.amount < 1)
            {
                var notification = new NNotEnoughCurrency();
                notification.type = availableWorker.type;
                Messenger.Dispatch(notification);

                return;
            }

            updateWorker.mode = GenericStatus.SPEND;
            Messenger.Dispatch(updateWorker);

            // The tag is added before the job starts, and FinishRepairJob removes it again.
            request.entity.Data.Tags = request.entity.Data.Tags.AddTag(EntityTags.UNDER_CONSTRUCTION);

            // The job is handed back through the request so the requester can follow its progress.
            request.job = AddRepairJob(request.entity, request.duration);
        }

        RepairJob AddRepairJob(IGameEntityBehaviour entity, float duration)
        {
            RepairJob job = null;
            // Returns null when the pool gives no job; no BEGIN notice is sent then.
            if (!jobs.Spawn(ref job)) return null;

            job.duration = duration;
            job.remainingTime = duration;
            job.progress = 0;

            job.entity = entity;
            
            var notice = new NRepairJobUpdated();
            notice.entity = entity;
            notice.status = GenericStatus.BEGIN;

            Messenger.Dispatch(notice);

            return job;
        }

        // when a job is done
        private void FinishRepairJob(RepairJob job)
        {
            job.remainingTime = 0;

            ICircuitEntityDefinition definition = job.entity.Data as ICircuitEntityDefinition;

            // Clears both BROKEN and UNDER_CONSTRUCTION in one step and switches the circuit on.
            job.entity.Data.Tags = definition.Tags.RemoveTag(EntityTags.BROKEN | EntityTags.UNDER_CONSTRUCTION);
            definition.On = true;

            // The worker is returned only while the entity's game object is active.
            if (job.entity.gameObject.activeSelf)
            {
                updateWorker.mode = GenericStatus.ADD;
                Messenger.Dispatch(updateWorker);
            }

            var notice = new NRepairJobUpdated();
            notice.entity = job.entity;
            notice.status = GenericStatus.END;

            Messenger.Dispatch(notice);
        }

        private void FinishAllRepairJobs()
        {
            for (int i = jobs.Actives.Count - 1; i >= 0; --i)
            {
                jobs.Despawn(jobs.Actives[i]);
            }
        }

        public RepairJob GetRepairJob(IGameEntityBehaviour entity)
        {
            for (int i = jobs.Actives.Count - 1; i >= 0; --i)
            {
                RepairJob job = jobs.Actives[i];
                if (job.entity == entity) return job;
            }

            return null;
        }

        void OnUnloadLevel(NLevelUnloading msg)
        {
            // finish all repairs during the level travel
            FinishAllRepairJobs();
        }

        public int ActiveJobs { get { return jobs.Actives.Count; } }
    }
}
