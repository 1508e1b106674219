/*
 * Info panel for a selected producer that reacts to Messenger events and keeps its PowerAdjuster
 * in step. Selecting a producer dispatches a request to show this panel, fills the preview and
 * hands the producer to the adjuster. Deselecting hides the panel and detaches the adjuster by
 * passing null. Production, frequency and circuit events refresh the adjuster only once a circuit
 * monitor exists and a producer is held. The monitor comes from the modules received at setup,
 * which must arrive before a level loads.
 */
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using Zalvivo.Managers;
using SollaVik;
using UnityEngine;
using UnityEngine.UI;

namespace Zalvivo.UI
{
    public class PowerPlantInfoPanel : UIPanel
    {
        private ProducerBehaviour powerPlant;
        public PowerAdjuster adjuster;
        public CircuitMonitor circuitMonitor;

        public EntityPreview preview;

        private CShowPanel showPanel;
        private ModuleRefs modules;

        void Start()
        {
            powerPlant = null;
            showPanel = new CShowPanel(null, UIPanelType.INFO_POWERPLANT);

            Messenger.AddListener<NProductionChanged>(OnProductionChanged);
            Messenger.AddListener<NSelectedEntity>(OnSelectedEntity);
            Messenger.AddListener<NHzUpdated>(OnHzUpdated);
            Messenger.AddListener<NCircuitChanged>(OnCircuitChanged);
            Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
            Messenger.AddListener<NDeselectedEntity>(OnDeselectedEntity);
            Messenger.AddListener<QVisibleAdjuster>(OnVisibleQuery);
            Messenger.AddListener<NSetupComplete>(OnSetupComplete);

            adjuster.isOpen = false;
        }

        private void OnVisibleQuery(QVisibleAdjuster msg)
        {
            // Combines with other responders by OR, so the query answers true if any adjuster is
            // open.
            msg.value |= adjuster.isOpen;
        }

        private void OnDeselectedEntity(NDeselectedEntity msg)
        {
            Hide();
        }

        private void OnSetupComplete(NSetupComplete msg)
        {
            modules = msg.modules;
        }

        private void OnLevelLoaded(NLevelLoaded msg)
        {
            circuitMonitor = modules.simulator.CircuitMonitor;
        }

        private void OnProductionChanged(NProductionChanged msg)
        {
            // Only on/off producers are mirrored here; editable ones get their value from the
            // scroll view.
            if (circuitMonitor == null || powerPlant == null || msg.entity != powerPlant || powerPlant.Data.UserEditable) return;
            //Update the UI
            adjuster.Production = powerPlant.Data.PotentialProduction / 100;
        }

        private void OnHzUpdated(NHzUpdated msg)
        {
            if (circuitMonitor == null || powerPlant == null) return;
            adjuster.UpdateHz();
        }

        private void OnCircuitChanged(NCircuitChanged msg)
        {
            if (circuitMonitor == null || powerPlant == null) return;
            adjuster.UpdateHz();
        }

        private void OnSelectedEntity(NSelectedEntity msg)
        {
            //If in editor mode, skip here
            if (UIPanelEditor.inEditor)
                return;

            // Cleared first, so selecting something other than a producer leaves no stale
            // reference.
            powerPlant = null;

            if (msg.type.GetBaseType() != EntityType.PRODUCER) return;
            Messenger.Dispatch(showPanel);

            preview.SetSprite(msg.entity.Data.ThumbnailName);
            Loc.Get(msg.entity.Data.LocalizedName, SetName);
            Loc.Forget(msg.entity.Data.LocalizedName, SetName);
            
            // The cast gives null for entities that are not ProducerBehaviour, and SetProducer
            // then returns after storing null.
            powerPlant = msg.entity as ProducerBehaviour;
            adjuster.SetProducer(powerPlant);
        }

        private void SetName(string str)
        {
            preview.entityTitle.text = str;
        }

        public override void Show()
        {
            base.Show();
            preview.Show();
            adjuster.isOpen = true;
        }

        public override void Hide()
        {
            base.Hide();
            preview.Hide();
            adjuster.isOpen = false;
            // Clearing powerPlant stops the event handlers from refreshing, and passing null to
            // SetProducer detaches the adjuster from the old producer.
            powerPlant = null;
            adjuster.SetProducer(powerPlant);

        }

        private bool IsBroken(IGameEntityBehaviour entity)
        {
            return entity.Data.Tags.HasTag(EntityTags.BROKEN);
        }

        private bool IsUnderConstruction(IGameEntityBehaviour entity)
        {
            return entity.Data.Tags.HasTag(EntityTags.UNDER_CONSTRUCTION);
        }
    }
}
