/*
 * Advances the placed entities each frame by handing each one to the updater for its kind. Update
 * fetches the board's entities through modules and checks each against four kinds in turn, so an
 * entity matching several kinds is updated by each. Placement and weather messages push current
 * weather into producers and consumers. The sub-updaters receive this instance and can use Notify
 * and the tag checks.
 */
using System.Collections.Generic;

using Zalvivo.Sim;
using Zalvivo.Interfaces;
using Zalvivo.Behaviours.Entities;

namespace Zalvivo.Managers
{
    public class EntityUpdater
    {
        public ModuleRefs modules { get; private set; }

        /// <summary>
        /// Reused buffer that is cleared and refilled by both Update and UpdateWeather instead of
        /// being allocated each frame.
        /// </summary>
        private List<IGameEntityBehaviour> entities;

        /// <summary>
        /// One notification object is reused for every Notify, so its fields are overwritten on
        /// each call.
        /// </summary>
        private NEntityNotification notification;

        CableUpdater cables;
        ProducerUpdater producers;
        ConsumerUpdater consumers;
        SwedenUpdater sweden;

        public EntityUpdater(Simulator sim, ModuleRefs modRefs)
        {
            modules = modRefs;
            
            entities = new List<IGameEntityBehaviour>(100);
            
            notification = new NEntityNotification();

            cables = new CableUpdater(this);
            producers = new ProducerUpdater(this);
            consumers = new ConsumerUpdater(this);
            sweden = new SwedenUpdater(this);

            SollaVik.Messenger.AddListener<NWeatherUpdated>(UpdateWeather);
            SollaVik.Messenger.AddListener<NPlacedEntity>(PlacedEntity);
        }

        private void PlacedEntity(NPlacedEntity msg)
        {
            IGameEntityBehaviour entity = msg.entity;
            // The checks are independent: an entity that is both a producer and a consumer gets
            // both updates.
            if(entity is IProducer)
                modules.weather.UpdateProducer(entity as IProducer);
            if(entity is IConsumer)
                modules.weather.UpdateConsumer(entity as IConsumer);
        }

        public void Update()
        {
            entities.Clear();
            modules.entities.GetEntitiesOnBoard<IGameEntityBehaviour>(ref entities);

            IGameEntityBehaviour entity = null;
            // i holds the count taken once before the loop.
            for (int i = entities.Count, j = 0; j < i; j++)
            {
                entity = entities[j];
                //Update physical model
                if (entity is IProducer)
                {
                    producers.Update(entity as IProducer);
                }
                if (entity is IConsumer)
                {
                    consumers.Update(entity as IConsumer);
                }
                if (entity is CableBehaviour)
                {
                    cables.Update(entity as CableBehaviour);
                }
                if (entity is SwedenBehaviour)
                {
                    sweden.Update(entity as SwedenBehaviour);
                }
            }
            
        }

        void UpdateWeather(NWeatherUpdated msg)
        {
            entities.Clear();
            modules.entities.GetEntitiesOnBoard<IGameEntityBehaviour>(ref entities);
            
            foreach (IGameEntityBehaviour ent in entities)
            {
                if(ent is IProducer)
                    modules.weather.UpdateProducer(ent as IProducer);
                
                if(ent is IConsumer)
                    modules.weather.UpdateConsumer(ent as IConsumer);
            }  
        }

        /// <summary>
        /// type defaults to NONE, which HideNotification also sends along with show set to false.
        /// </summary>
        public void Notify(IGameEntityBehaviour entity, bool show, Data.EntityNotificationType type = Data.EntityNotificationType.NONE)
        {
            notification.entity = entity;
            notification.type = type;
            notification.show = show;
            SollaVik.Messenger.Dispatch(notification);
        }

        public void HideNotification(IGameEntityBehaviour entity)
        {
            Notify(entity, false, Data.EntityNotificationType.NONE);
        }

        /// <summary>
        /// Both checks only read flags from the entity's Tags.
        /// </summary>
        public bool IsUnderConstruction(IGameEntityBehaviour entity)
        {
            return Data.TagsUtil.HasTag(entity.Data.Tags, Data.EntityTags.UNDER_CONSTRUCTION);
        }

        public bool IsBroken(IGameEntityBehaviour entity)
        {
            return Data.TagsUtil.HasTag(entity.Data.Tags, Data.EntityTags.BROKEN);
        }
    }
}
