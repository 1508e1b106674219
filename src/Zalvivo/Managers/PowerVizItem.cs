/*
 * Draws the power overlays for one game entity as separate flat layers: a ground patch, a cable
 * outline and stream, and a building outline and stream. Each layer is a child GameObject with its
 * own mesh and vertex colours. Setup creates one child per layer, and Initialise then builds
 * meshes for a producer, consumer or cable. UpdateCable, UpdateHouse and UpdatePlant recolour,
 * resize or toggle those children from simulation state, and the cable and house paths return
 * early when nothing changed since the last call. The pulse methods move a pulse object along
 * cables with DOTween, and KillPulse returns it to the shared LinePulseManager. Reset strips
 * per-item meshes so the object can serve another entity.
 */
using DG.Tweening;
using SollaVik;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zalvivo.Managers
{
    public class PowerVizItem : MonoBehaviour
    {
        /// <summary>
        /// Selects how CreateMesh builds a mesh: Circle is a generated fan, DottedCircle is the
        /// loaded "DottedLine" mesh sized by scaling the child, and ScriptedMesh is a generated
        /// quad.
        /// </summary>
        public enum MeshType
        {
            ScriptedMesh = 1,
            Circle = 2,
            DottedCircle = 3
        }

        /// <summary>
        /// Each value keys one child in _children and at most one entry in _meshes and _colours, so
        /// the integer values must stay distinct.
        /// </summary>
        public enum PowerVizType
        {
            Ground = 1,
            CableOutline = 2,
            CableStream = 3,
            BuildingOutline = 4,
            BuildingStream = 5
        }

        #region Static Variables

        /// <summary>
        /// Cable size keys are the sum of the integer values of the cable kind and size, compared
        /// in Initialise and SetCableMeshData with the hash of the cable's Data.Type.
        /// </summary>
        public const int CABLE_SMALL_TYPE  = (int)Zalvivo.Data.EntityType.CABLE + (int)Zalvivo.Data.EntityType.SMALL;
        public const int CABLE_MEDIUM_TYPE = (int)Zalvivo.Data.EntityType.CABLE + (int)Zalvivo.Data.EntityType.MEDIUM;
        public const int CABLE_LARGE_TYPE  = (int)Zalvivo.Data.EntityType.CABLE + (int)Zalvivo.Data.EntityType.LARGE;
        /// <summary>
        /// Serves both as the cell-width fraction of a large cable and as the share of corner-mesh
        /// width taken as line width when placing a corner.
        /// </summary>
        private const float CABLE_LARGE_SCALE = 0.25f;
        /// <summary>
        /// Stream circles are scaled to MIN + 0.55 × tension, then divided by
        /// CABLE_BUILDING_LARGE_SCALE because the stream circle is already built at that diameter;
        /// full tension gives (0.25 + 0.55) / 0.8 = 1.
        /// </summary>
        private const float CABLE_BUILDING_MIN_SCALE = 0.25f;
        private const float CABLE_BUILDING_LARGE_SCALE = 0.8f;
        private const float CABLE_BUILDING_INCREMENT = 0.18333334f;
        private const float CABLE_BUILDING_SCALE_OFFSET = 1.3636364f;
        /// <summary>
        /// While travelling, a pulse is drawn at this fraction of its tension-based scale.
        /// </summary>
        private const float CABLE_PULSE_MOVE_SCALE = 0.7f;

        /// <summary>
        /// Ground tints for cable and plant states; the first three share a low alpha, while the
        /// broken tint is opaque.
        /// </summary>
        private static Color32 GROUND_ACTIVE = new Color32(57, 228, 226, 43);
        private static Color32 GROUND_INACTIVE = new Color32(55, 46, 76, 43);
        private static Color32 GROUND_PRESSURED = new Color32(225, 152, 103, 43);
        private static Color32 GROUND_BROKEN = new Color32(255, 80, 80, 255);

        /// <summary>
        /// Outline colours for off and on lines, then stream colours for idle, pressured and broken
        /// load.
        /// </summary>
        private static Color32 CABLE_OUTLINE_OFF_COLOUR = new Color32(74, 62, 86, 255);
        private static Color32 CABLE_OUTLINE_COLOUR = new Color32(255, 255, 255, 43);
        private static Color32 CABLE_ACTIVE = new Color32(0, 223, 255, 255);
        private static Color32 CABLE_PRESSURED = new Color32(252, 250, 150, 255);
        private static Color32 CABLE_BROKEN = new Color32(255, 80, 80, 255);

        /// <summary>
        /// Shared by every item and built once in SetupPrefab; tension 0 samples the pressured
        /// colour and 1 the broken colour. They must exist before any update or pulse with non-zero
        /// tension.
        /// </summary>
        private static Gradient _groundGradient;
        private static Gradient _cableGradient;

        public   ICircuitEntityBehaviour entity = null;

        /// <summary>
        /// Snapshot of the on, connected and disrupted flags from the last update, compared by
        /// UpdateCable and UpdateHouse to skip repeated work; null means no update since creation
        /// or Reset.
        /// </summary>
        private class Data {
            public bool On;
            public bool isConnected;
            public bool isDisrupted;
        }
        /// <summary>
        /// -1 means unset. SetMeshData ignores a repeat of the same index, and the values 3, 6, 9
        /// and 12 switch the cable stream and the pulse to their corner paths.
        /// </summary>
        public int meshIndex = -1;
        /// <summary>
        /// All three maps are keyed by (int)PowerVizType and created in Setup; Reset clears _meshes
        /// and _colours but keeps _children.
        /// </summary>
        private Dictionary<int, GameObject> _children = null;
        private Dictionary<int, Mesh> _meshes = null;
        private Dictionary<int, Color32[]> _colours = null;

        /// <summary>
        /// Set by Initialise; at most one of _cable and _house is non-null, and it decides which
        /// update path can run without a null dereference.
        /// </summary>
        private Grids.Grid                  _grid   = null;
        private Behaviours.Entities.CableBehaviour    _cable  = null;
        private Behaviours.Entities.ConsumerBehaviour _house  = null;

        private bool _isInitialised = false;
        private Data _prevData = null;

        /// <summary>
        /// Last readings used by the skip checks; -1 is the value restored by Reset.
        /// </summary>
        private float _prevCableTension = -1f;
        private float _prevCableCurrent = -1f;
        private float _prevConsumption = -1f;
        private float _prevActualConsumption = -1f;
        /// <summary>
        /// Cell-width fraction for this cable's size, recomputed each time SetCableMeshData runs.
        /// </summary>
        private float _cableScale;

        /// <summary>
        /// PULSE_MIN_DURATION is the length of each half of the grow-and-shrink scale tween in
        /// AnimatePulse.
        /// </summary>
        private const float PULSE_MIN_DURATION = 0.15f;
        private const float PULSE_MAX_DURATION = 1.0f;

        /// <summary>
        /// Tweens and pulse this item is currently driving; AnimatePulseComplete and KillPulse null
        /// them, and KillPulse uses _currentPulseData to decide whether anything is running.
        /// </summary>
        private Tweener _currentTweenMove = null;
        private Tweener _currentTweenScale = null;
        private PulseData _currentPulseData = null;

        // home cfg
        private static int HOUSE_SMALL_TYPE  = Zalvivo.Data.EntityType.CONSUMER.GetHashCode() + Zalvivo.Data.EntityType.SMALL.GetHashCode();
        /// <summary>
        /// Compared with the hash of the consumer's Data.Type in Initialise and UpdateHouse; a type
        /// matching none of the three gives scale 0.
        /// </summary>
        private static int HOUSE_MEDIUM_TYPE = Zalvivo.Data.EntityType.CONSUMER.GetHashCode() + Zalvivo.Data.EntityType.MEDIUM.GetHashCode();
        private static int HOUSE_LARGE_TYPE  = Zalvivo.Data.EntityType.CONSUMER.GetHashCode() + Zalvivo.Data.EntityType.LARGE.GetHashCode();
        /// <summary>
        /// Base diameters of a house's outline and stream per size, before the consumption factor
        /// is applied.
        /// </summary>
        private const float HOUSE_SMALL_SCALE  = 1f;
        private const float HOUSE_MEDIUM_SCALE = 1.25f;
        private const float HOUSE_LARGE_SCALE  = 1.5f;
        /// <summary>
        /// Static, assigned only by the first SetupPrefab call, and used by KillPulse to hand the
        /// pulse back.
        /// </summary>
        private static LinePulseManager linePulseManager;
        /// <summary>
        /// Materials loaded once by name and shared by all items, both for layer meshes in AddMesh
        /// and for pulse meshes.
        /// </summary>
        private static Dictionary<string, Material> materialDict = new Dictionary<string, Material>();

        #endregion Static Variables

        /// <summary>
        /// The body runs only once while the static gradients are unset: after the first call, the
        /// _groundGradient guard makes later calls change nothing, even with a different
        /// LinePulseManager.
        /// </summary>
        public void SetupPrefab(LinePulseManager lpm)
        {
            if (_groundGradient != null)
                return;

            linePulseManager = lpm;

            _groundGradient = GradientUtil.Create()
                .SetColor(GROUND_PRESSURED, 0.0f)
                .SetColor(GROUND_BROKEN, 1.0f)
                .gradient;

            _cableGradient = GradientUtil.Create()
                .SetColor(CABLE_PRESSURED, 0.0f)
                .SetColor(CABLE_BROKEN, 1.0f)
                .gradient;
        }

        /// <summary>
        /// Runs once per instance. It creates one child per PowerVizType under this transform,
        /// keyed by enum value, and must run before Initialise, the update methods or Reset, which
        /// all index _children directly.
        /// </summary>
        public void Setup()
        {
            if (_isInitialised)
                return;

            _isInitialised = true;
            _children = new Dictionary<int, GameObject>();
            _meshes = new Dictionary<int, Mesh>();
            _colours = new Dictionary<int, Color32[]>();

            // GetNames and GetValues return members in the same value order, so index i pairs each
            // name with its value.
            string[] vizTypeNames = Enum.GetNames(typeof(PowerVizType));
            PowerVizType[] vizTypes = (PowerVizType[])Enum.GetValues(typeof(PowerVizType));
            int numOfTypes = vizTypeNames.Length;

            for (int i = 0; i < numOfTypes; i++) {
                PowerVizType vizType = vizTypes[i];
                GameObject go = new GameObject();
                go.name = vizTypeNames[i];
                go.transform.parent = transform;
                go.transform.position = Vector3.zero;
                go.transform.localEulerAngles = Vector3.zero;
                go.transform.localScale = Vector3.one;

                _children.Add((int)vizType, go);
            }
        }

        /// <summary>
        /// Builds meshes for the entity's kind. Producers get a ground quad, consumers a dotted
        /// outline and a stream circle, and cables a ground quad plus outline and stream circles;
        /// straight or corner cable strips come later from SetMeshData. Run it once per Setup or
        /// Reset, since CreateMesh adds to _meshes and Dictionary.Add throws on an existing key.
        /// </summary>
        public void Initialise(Grids.Grid grid, IGameEntityBehaviour entity)
        {
            _grid = grid;

            if (entity is IProducer) {
                CreateMesh(PowerVizType.Ground, MeshType.ScriptedMesh);
                // Ground starts in the broken tint until the first update recolours it.
                SetMeshColour(PowerVizType.Ground, GROUND_BROKEN);

                _children[(int)PowerVizType.Ground].SetActive(true);
            }
            else if (entity is IConsumer) {
                _house = (Behaviours.Entities.ConsumerBehaviour)entity;

                int entityTypeHash = _house.Data.Type.GetHashCode();
                float scale = entityTypeHash == HOUSE_SMALL_TYPE  ? HOUSE_SMALL_SCALE :
                              entityTypeHash == HOUSE_MEDIUM_TYPE ? HOUSE_MEDIUM_SCALE :
                              entityTypeHash == HOUSE_LARGE_TYPE  ? HOUSE_LARGE_SCALE : 0.0f;

                // Outline size grows with demand by a factor of 1 + Consumption/200; zero
                // consumption leaves the base house scale.
                scale *= 1f + (_house.Data.Consumption / 200);

                // The dotted outline is the loaded mesh, so its diameter comes from scaling the
                // child in x and z, while the stream circle is generated at that diameter.
                CreateMesh(PowerVizType.BuildingOutline, MeshType.DottedCircle, scale, scale);
                _children[(int)PowerVizType.BuildingOutline].SetActive(true);

                CreateMesh(PowerVizType.BuildingStream, MeshType.Circle, scale, scale);
                SetMeshColour(PowerVizType.BuildingStream, CABLE_ACTIVE);
            }
            else if (entity is Behaviours.Entities.CableBehaviour)
            {
                _cable = (Behaviours.Entities.CableBehaviour)entity;

                CreateMesh(PowerVizType.Ground, MeshType.ScriptedMesh);
                SetMeshColour(PowerVizType.Ground, GROUND_BROKEN);
                _children[(int)PowerVizType.Ground].SetActive(true);

                int entityTypeHash = _cable.Data.Type.GetHashCode();

                float scale = 0f;
                // A cable type matching none of the three keys leaves scale 0 and a zero-size
                // outline circle.
                if (entityTypeHash == CABLE_SMALL_TYPE) {
                    scale = 0.43333334f;
                }
                else if (entityTypeHash == CABLE_MEDIUM_TYPE) {
                    scale = 0.6166667f;
                }
                else if (entityTypeHash == CABLE_LARGE_TYPE) {
                    scale = CABLE_BUILDING_LARGE_SCALE;
                }

                CreateMesh(PowerVizType.BuildingOutline, MeshType.Circle, scale, scale);
                SetMeshColour(PowerVizType.BuildingOutline, CABLE_OUTLINE_OFF_COLOUR);
                _children[(int)PowerVizType.BuildingOutline].SetActive(true);

                // The stream circle is built at the large diameter; UpdateCable shrinks it by
                // transform scale, dividing by the same constant.
                CreateMesh(PowerVizType.BuildingStream, MeshType.Circle, CABLE_BUILDING_LARGE_SCALE, CABLE_BUILDING_LARGE_SCALE);
            }
        }

        /// <summary>
        /// Recolours and resizes the cable layers from _cable's live state, so the item must have
        /// been initialised with a cable. It returns early when the on, connected and disrupted
        /// flags, the tension and the current all match the values stored at the end of the last
        /// call.
        /// </summary>
        public void UpdateCable(Zalvivo.Data.CableDefinition data)
        {
            if (_prevData != null) {
                Data prevData = _prevData;
                if (_cable.Data.On == prevData.On && _cable.isConnected == prevData.isConnected && _cable.isDisrupted == prevData.isDisrupted &&
                    _prevCableTension == _cable.LoadTension.Tension && _prevCableCurrent == _cable.Current)
                {
                    return;
                }
            }

            // Three outcomes: disconnected draws everything off; connected but disrupted hides the
            // streams and dims outlines; otherwise streams are sized by current and coloured by
            // tension.
            if (_cable.isConnected)
            {
                if (_cable.isDisrupted)
                {
                    // A disrupted line that is switched on shows the inactive ground tint;
                    // switched off, it shows the broken tint.
                    SetMeshColour(PowerVizType.Ground, _cable.Data.On ? GROUND_INACTIVE : GROUND_BROKEN);
                    SetMeshColour(PowerVizType.CableOutline, CABLE_OUTLINE_OFF_COLOUR);
                    SetMeshColour(PowerVizType.BuildingOutline, CABLE_OUTLINE_OFF_COLOUR);
                    _children[(int)PowerVizType.CableStream].SetActive(false);
                    _children[(int)PowerVizType.BuildingStream].SetActive(false);
                }
                else
                {
                    // Current at or below 0.01 counts as idle, so the streams are hidden and any
                    // running pulse is stopped and despawned.
                    if (_cable.Current > 0.01f)
                    {
                        float capacity = (_cable.Data.maxCapacity / 90f);
                        // Normalised tension is min(maxCapacity/90, Current/90, 1). For example,
                        // maxCapacity 45 and Current 90 give min(0.5, 1, 1) = 0.5, so the stream
                        // never looks wider than the cable's capacity allows.
                        float currentTension = Mathf.Min(Mathf.Min(capacity, (_cable.Current / 90f)), 1);
                        // For these four meshIndex values the stream is rebuilt each pass as a
                        // corner mesh whose width follows tension, instead of scaling a straight
                        // strip along x.
                        if (meshIndex == 3 || meshIndex == 6 || meshIndex == 12 || meshIndex == 9)
                        {
                            // The corner stream is stored under the CableStream key, the same
                            // key as the straight stream mesh. Removing that key here drops the
                            // straight stream mesh as well.
                            if (_meshes.ContainsKey((int)PowerVizType.CableStream))
                            {
                                Mesh oldMesh = _meshes[(int)PowerVizType.CableStream];
                                Destroy(oldMesh);
                                _meshes.Remove((int)PowerVizType.CableStream);
                            }

                            // Worked case with a 1 × 1 cell and tension 0.5: width 0.25, lineWidth
                            // 0.0625, height 0.5625, offsetX 0.21875 and offsetY -0.21875.
                            float width = _grid.CellWidth * CABLE_LARGE_SCALE * 2f * currentTension;
                            float lineWidth = width * CABLE_LARGE_SCALE;
                            float height = _grid.CellHeight * 0.5f + lineWidth;
                            float offsetX = height * 0.5f - lineWidth;
                            float offsetY = -offsetX;
                            Mesh mesh = CreateCornerMesh(width, height, offsetX, offsetY);
                            AddMesh(PowerVizType.CableStream, mesh);
                            // AddMesh only attaches the mesh to the child, so it is also
                            // registered here to be recoloured below and removed on the next pass.
                            _meshes.Add((int)PowerVizType.CableStream, mesh);
                        }
                        else
                        {
                            // Straight streams keep their mesh and narrow through x scale, so
                            // tension 0.5 draws the strip at half width.
                            GameObject cableStream = _children[(int)PowerVizType.CableStream];
                            GOAssembler.Modify(cableStream)
                                .SetScale(new Vector3(currentTension, 1.0f, 1.0f));
                        }
                        
                        // Tension 0.5 gives (0.25 + 0.275) / 0.8 ≈ 0.656 of the stream circle that
                        // was built at 0.8.
                        float scale = CABLE_BUILDING_MIN_SCALE + (0.55f * currentTension);
                        scale = scale / CABLE_BUILDING_LARGE_SCALE;

                        GOAssembler.Modify(_children[(int)PowerVizType.BuildingStream])
                            .SetScale(Vector3.one * scale);

                        _children[(int)PowerVizType.CableStream].SetActive(true);
                        _children[(int)PowerVizType.BuildingStream].SetActive(true);
                    }
                    else
                    {
                        KillPulse();
                        _children[(int)PowerVizType.CableStream].SetActive(false);
                        _children[(int)PowerVizType.BuildingStream].SetActive(false);
                    }

                    // Zero tension uses the fixed active colours; otherwise both gradients are
                    // sampled at the tension, so 1 gives the broken red and values in between
                    // blend from the pressured colour.
                    if (_cable.LoadTension.Tension == 0.0f) {
                        SetMeshColour(PowerVizType.Ground, GROUND_ACTIVE);
                        if (_meshes.ContainsKey((int)PowerVizType.CableStream))
                            SetMeshColour(PowerVizType.CableStream, CABLE_ACTIVE);

                        SetMeshColour(PowerVizType.BuildingStream, CABLE_ACTIVE);

                        // A pulse currently on this cable is recoloured too, so it matches the
                        // line it travels on.
                        if (_currentPulseData != null)
                            SetMeshColour(_currentPulseData.pulseMesh, CABLE_ACTIVE);
                    }
                    else
                    {
                        Color32 cableColour = _cableGradient.Evaluate(_cable.LoadTension.Tension);
                        SetMeshColour(PowerVizType.Ground, _groundGradient.Evaluate(_cable.LoadTension.Tension));

                        if (_meshes.ContainsKey((int)PowerVizType.CableStream))
                            SetMeshColour(PowerVizType.CableStream, cableColour);

                        SetMeshColour(PowerVizType.BuildingStream, cableColour);

                        if (_currentPulseData != null)
                            SetMeshColour(_currentPulseData.pulseMesh, cableColour);
                    }

                    SetMeshColour(PowerVizType.CableOutline, CABLE_OUTLINE_COLOUR);
                    SetMeshColour(PowerVizType.BuildingOutline, CABLE_OUTLINE_COLOUR);
                }
            }
            else
            {
                // A disconnected cable stops its pulse, hides both streams and dims the ground and
                // both outlines.
                KillPulse();
                _children[(int)PowerVizType.CableStream].SetActive(false);
                _children[(int)PowerVizType.BuildingStream].SetActive(false);

                SetMeshColour(PowerVizType.Ground, GROUND_INACTIVE);
                SetMeshColour(PowerVizType.CableOutline, CABLE_OUTLINE_OFF_COLOUR);
                SetMeshColour(PowerVizType.BuildingOutline, CABLE_OUTLINE_OFF_COLOUR);
            }

            // Stored after every pass that did not return early; the next call compares against
            // these.
            _prevData = new Data() { isConnected = _cable.isConnected, isDisrupted = _cable.isDisrupted, On = _cable.Data.On };
            _prevCableTension = _cable.LoadTension.Tension;
            _prevCableCurrent = _cable.Current;
        }

        /// <summary>
        /// The skip check and the resize read _house, while the stream condition reads the house
        /// argument's On and isConnected. No resize happens on the first call because that branch
        /// sits inside the _prevData check; Initialise has already sized the outline for the
        /// starting consumption.
        /// </summary>
        public void UpdateHouse(Behaviours.Entities.ConsumerBehaviour house)
        {
            if (_prevData != null) {
                Data prevData = _prevData;
                if (_house.Data.On == prevData.On && _house.isConnected == prevData.isConnected && _house.isDisrupted == prevData.isDisrupted &&
                    _house.Data.Consumption == _prevConsumption && _prevActualConsumption == _house.ActualConsumption)
                {
                    return;
                }

                // When demand changes, the outline is hidden at zero or rescaled, and the stream
                // circle is rebuilt, since its diameter is baked into the mesh.
                if (_house.Data.Consumption != _prevConsumption)
                {
                    if (_house.Data.Consumption == 0.0f)
                    {
                        _children[(int)PowerVizType.BuildingOutline].SetActive(false);
                    }
                    else
                    {
                        GameObject outline = _children[(int)PowerVizType.BuildingOutline];
                        int entityTypeHash = _house.Data.Type.GetHashCode();
                        float scale = entityTypeHash == HOUSE_SMALL_TYPE ? HOUSE_SMALL_SCALE :
                                      entityTypeHash == HOUSE_MEDIUM_TYPE ? HOUSE_MEDIUM_SCALE :
                                      entityTypeHash == HOUSE_LARGE_TYPE ? HOUSE_LARGE_SCALE : 0.0f;

                        scale *= 1f + (_house.Data.Consumption / 200);
                        // Only x and z change; the outline's y scale is kept.
                        outline.transform.localScale = new Vector3(scale, outline.transform.localScale.y, scale);
                        _children[(int)PowerVizType.BuildingOutline].SetActive(true);

                        // modify mesh
                        if (_meshes.ContainsKey((int)PowerVizType.BuildingStream))
                        {
                            Mesh oldMesh = _meshes[(int)PowerVizType.BuildingStream];
                            GameObject.Destroy(oldMesh);
                            _meshes.Remove((int)PowerVizType.BuildingStream);
                        }

                        // The old stream mesh was removed first, so this Add does not hit an
                        // existing key.
                        CreateMesh(PowerVizType.BuildingStream, MeshType.Circle, scale, scale);
                        SetMeshColour(PowerVizType.BuildingStream, CABLE_ACTIVE);
                    }
                }
            }
            
            /**
             * Stream
             */
            if (house.Data.On && house.isConnected)
            {
                // Zero or negative actual or requested consumption hides the stream, which also
                // keeps the ratio below from dividing by a zero request.
                if (_house.ActualConsumption <= 0.0f || _house.Data.Consumption <= 0.0f)
                {
                    _children[(int)PowerVizType.BuildingStream].SetActive(false);
                }
                else
                {
                    // Stream scale is the ratio of actual to requested consumption in x and z, so
                    // a fully supplied house shows the circle at its built size.
                    float tensionPercent = _house.ActualConsumption / _house.Data.Consumption;
                    GOAssembler.Modify(_children[(int)PowerVizType.BuildingStream]).SetScale(new Vector3(tensionPercent, 1f, tensionPercent));

                    _children[(int)PowerVizType.BuildingStream].SetActive(true);
                }
            }
            else
            {
                _children[(int)PowerVizType.BuildingStream].SetActive(false);
            }
            
            _prevData = new Data() { isConnected = _house.isConnected, isDisrupted = _house.isDisrupted, On = _house.Data.On };
            _prevConsumption = _house.Data.Consumption;
            _prevActualConsumption = _house.ActualConsumption;
        }

        /// <summary>
        /// Colours only the ground quad from the producer's on flag and its circuit's frequency
        /// status. It keeps no snapshot, so it recolours on every call.
        /// </summary>
        public void UpdatePlant(Zalvivo.Data.ProducerDefinition data)
        {
            // Get HZ for the circutOwner
            CircuitData circuitInfo = data.Owner.Modules.simulator.CircuitMonitor.GetCircuit(data.Owner);
            // When no circuit is found, the status counts as None and is drawn like a balanced
            // one.
            HzMonitor.HzBalanceStatus circuitStatus = circuitInfo != null ? HzMonitor.GetStatus(circuitInfo.Hz) : HzMonitor.HzBalanceStatus.None;

            if (data.On)
            {
                switch (circuitStatus)
                {
                    case HzMonitor.HzBalanceStatus.None:
                    case HzMonitor.HzBalanceStatus.Balanced:
                        // A zero ProductionPercentage keeps the translucent active tint; any other
                        // value shows the same colour at full alpha.
                        if (data.ProductionPercentage == 0.0f)
                        {
                            SetMeshColour(PowerVizType.Ground, GROUND_ACTIVE);
                        }
                        else
                        {
                            Color32 colour = GROUND_ACTIVE;
                            colour.a = 255;
                            SetMeshColour(PowerVizType.Ground, colour);
                        }
                        break;

                    // Any status other than None or Balanced shows the broken tint.
                    default:
                        SetMeshColour(PowerVizType.Ground, GROUND_BROKEN);
                        break;
                }

                return;
            }
            
            if (!data.On)
            {
                SetMeshColour(PowerVizType.Ground, GROUND_INACTIVE);
            }
        }

        /// <summary>
        /// Records the mesh index and, for cables, rebuilds the line meshes. A call with an
        /// unchanged index returns at once, so a new name or rotation with the same index has no
        /// effect. It reads _grid, so it must follow Initialise.
        /// </summary>
        public void SetMeshData(int index, string meshName, float meshRotation)
        {
            if (meshIndex == index)
                return;

            meshIndex = index;

            if (_cable != null)
            {
                SetCableMeshData(meshName, meshRotation);
                return;
            }
        }

        /// <summary>
        /// Returns the item to its post-Setup state so it can be initialised for another entity:
        /// readings go back to -1, the entity references are cleared, and each child is reset to
        /// unit scale, hidden and stripped of renderer and filter. Static gradients, materials and
        /// the pulse manager stay as they are.
        /// </summary>
        public void Reset()
        {
            meshIndex = -1;
            _grid = null;

            _prevData = null;

            _prevCableTension = -1f;
            _prevCableCurrent = -1f;
            _prevConsumption = -1f;
            _prevActualConsumption = -1f;

            _cable = null;
            _house = null;

            PowerVizType[] vizTypes = (PowerVizType[])Enum.GetValues(typeof(PowerVizType));
            int numOfTypes = vizTypes.Length;

            for (int i = 0; i < numOfTypes; i++)
            {
                GameObject go = _children[(int)vizTypes[i]];
                go.transform.localScale = Vector3.one;
                go.SetActive(false);

                // DestroyImmediate removes the components before this method returns, rather than
                // at the end of the frame.
                DestroyImmediate(go.GetComponent<MeshRenderer>());
                DestroyImmediate(go.GetComponent<MeshFilter>());
            }

            // Both caches are cleared so that the next CreateMesh calls can Add under the same
            // keys. The meshes made here go with them; the shared loaded DottedLine stays.
            foreach (Mesh mesh in _meshes.Values)
                if (mesh != null && mesh.name != "DottedLine") Destroy(mesh);
            _meshes.Clear();
            _colours.Clear();
        }

        #region Line Visualisation

        // Used to create meshes and setup pulses
        public void CreateMesh(PulseData data)
        {
            // A pulse that already has a mesh is reused unchanged; otherwise it gets a 20-point
            // circle at the large stream diameter, coloured active, with its material taken from
            // the shared cache.
            if (data.pulseMesh != null)
                return;

            Mesh mesh = CreateCircleMesh(CABLE_BUILDING_LARGE_SCALE, 20);
            SetMeshColour(mesh, CABLE_ACTIVE);

            string matName = "VertexColorAlpha2775";
            Material mat;
            if (!materialDict.TryGetValue(matName, out mat))
            {
                mat = ResourceManager.LoadMaterial(matName);
                materialDict.Add(matName, mat);
            }

            GOAssembler.Modify(data.pulseGO)
                .SetMesh(mesh)
                .SetMaterial(mat, true, UnityEngine.Rendering.ShadowCastingMode.On);
            
            data.pulseMesh = mesh;
        }

        // Used to create meshes and setup pulses
        public void SetupPulseGO(PulseData data, ICircuitEntityBehaviour sourceEntity)
        {
            // The pulse is placed at the source entity's x and z with a fixed small y.
            CreateMesh(data);

            var cablePosition = sourceEntity.gameObject.transform.position;
            cablePosition.y = 0.0005f;
            data.pulseGO.transform.position = cablePosition;
        }

        //the the default - travelling to the next node
        public void AnimatePulseFromStart(PulseData data, Action<PulseData> callback)
        {
            // Set before SetPulseColour, which colours this pulse's mesh.
            _currentPulseData = data;

            GameObject sourceGO = data.currentNode.Value.gameObject;
            CableBehaviour cable = data.currentCable;
            GameObject target = data.pulseGO;

            SetPulseColour(cable);
            
            // The target is this item's position moved back by half the source-to-cable offset;
            // for example, this item and the cable at (2,0,0) with the source at (0,0,0) give a
            // target of (1,0,0).
            float differenceX = cable.transform.position.x - sourceGO.transform.position.x;
            float differenceZ = cable.transform.position.z - sourceGO.transform.position.z;
            
            Vector3 targetPos = transform.position;
            targetPos.x = targetPos.x - differenceX * 0.5f;
            targetPos.z = targetPos.z - differenceZ * 0.5f;

            // Stops tweens still running on the pulse so the new move and scale do not compete
            // with them.
            target.transform.DOKill();

            float capacity = (cable.Data.maxCapacity / 90f);
            float currentTension = Mathf.Min(Mathf.Min(capacity, (cable.Current / 90f)), 1);
            
            float scale = CABLE_BUILDING_MIN_SCALE + (0.55f * currentTension);
            scale = scale / CABLE_BUILDING_LARGE_SCALE;
            Vector3 scaleMax = Vector3.one * scale;

            // The pulse starts at zero size and grows to 0.7 of its tension scale in the last 0.1
            // s of the 0.5 s move, after a 0.4 s delay.
            GOAssembler.Modify(data.pulseGO).SetScale(Vector3.zero);
            
            //change to second node position
            _currentTweenMove = target.transform.DOMove(targetPos, 0.5f).OnComplete(() => {
                AnimatePulseComplete(data, callback);
            }).SetEase(Ease.Linear);
            _currentTweenScale = target.transform.DOScale(scaleMax * CABLE_PULSE_MOVE_SCALE, 0.1f).SetDelay(0.4f).SetEase(Ease.InQuad);

            // Called after both tweens are assigned because it sets timeScale on each of them.
            UpdateTweenTimeScale(cable.Current, cable.LoadTension.Tension);
        }

        /// <summary>
        /// Moves the pulse from the cable's centre halfway toward the next node, over 1 s before
        /// time scaling; currentNode.Next must exist.
        /// </summary>
        public void AnimatePulse(PulseData data, Action<PulseData> callback)
        {
            _currentPulseData = data;

            CableBehaviour cable = data.currentCable;
            LinkedListNode<ICircuitEntityBehaviour> currentNode = data.currentNode;
            GameObject target = data.pulseGO;

            SetPulseColour(cable);
            
            // For example, a cable at (0,0,0) and a next node at (2,0,0) give a target of (1,0,0).
            float differenceX = currentNode.Next.Value.transform.position.x - cable.transform.position.x;
            float differenceZ = currentNode.Next.Value.transform.position.z - cable.transform.position.z;

            Vector3 targetPos = cable.transform.position;
            targetPos.x = targetPos.x + differenceX * 0.5f;
            targetPos.z = targetPos.z + differenceZ * 0.5f;

            target.transform.DOKill();

            float capacity = (_cable.Data.maxCapacity / 90f);
            float currentTension = Mathf.Min(Mathf.Min(capacity, (_cable.Current / 90f)), 1);

            float scale = CABLE_BUILDING_MIN_SCALE + (0.55f * currentTension);
            scale = scale / CABLE_BUILDING_LARGE_SCALE;
            Vector3 scaleMin = Vector3.one * scale;

            GOAssembler.Modify(data.pulseGO).SetScale(scaleMin * CABLE_PULSE_MOVE_SCALE);

            // On these mesh indices the move runs as a two-point DOPath from the cable centre;
            // otherwise it runs as a plain DOMove. Both paths finish in AnimatePulseComplete.
            if (meshIndex == 3 || meshIndex == 6 || meshIndex == 12 || meshIndex == 9)
            {
                var path = new List<Vector3>();
                path.Add(cable.transform.position);
                path.Add(targetPos);

                _currentTweenMove = target.transform.DOPath(path.ToArray(), 1f)
                    .OnComplete(() => {
                        AnimatePulseComplete(data, callback);
                    })
                    .SetEase(Ease.Linear);
            }
            else
            {
                _currentTweenMove = target.transform.DOMove(targetPos, 1f).OnComplete(() => {
                    AnimatePulseComplete(data, callback);
                }).SetEase(Ease.Linear);
            }
            
            // After a 0.3 s delay the pulse grows to 1.1 × and then shrinks back to 0.7 ×, each
            // step taking 0.15 s; only the grow step is stored in _currentTweenScale.
            _currentTweenScale = target.transform.DOScale(scaleMin * 1.1f, PULSE_MIN_DURATION).SetDelay(0.3f).SetEase(Ease.OutQuad).OnComplete(() => {
                target.transform.DOScale(scaleMin * CABLE_PULSE_MOVE_SCALE, PULSE_MIN_DURATION).SetEase(Ease.InQuad);
            });

            UpdateTweenTimeScale(_cable.Current, _cable.LoadTension.Tension);
        }
        
        /// <summary>
        /// Final animation where pulse is gone.
        /// </summary>
        public void AnimatePulseToEnd(PulseData data, Action<PulseData> callback)
        {
            // Moves the pulse to this item's own position over 0.5 s while shrinking it to zero in
            // 0.1 s, so it vanishes early in the move.
            _currentPulseData = data;

            CableBehaviour cable = data.currentCable;
            GameObject target = data.pulseGO;
            Vector3 targetPos = transform.position;

            SetPulseColour(cable);
            
            target.transform.DOKill();

            float capacity = (cable.Data.maxCapacity / 90f);
            float currentTension = Mathf.Min(Mathf.Min(capacity, (cable.Current / 90f)), 1);

            float scale = CABLE_BUILDING_MIN_SCALE + (0.55f * currentTension);
            scale = scale / CABLE_BUILDING_LARGE_SCALE;
            Vector3 scaleMin = Vector3.one * scale;
            GOAssembler.Modify(data.pulseGO).SetScale(scaleMin * CABLE_PULSE_MOVE_SCALE);

            //change to middle node position
            _currentTweenMove = target.transform.DOMove(targetPos, 0.5f)
                .OnComplete(() => AnimatePulseComplete(data, callback))
                .SetEase(Ease.Linear);

            _currentTweenScale = target.transform.DOScale(Vector3.zero, 0.1f).SetEase(Ease.InQuad);

            UpdateTweenTimeScale(cable.Current, cable.LoadTension.Tension);
        }

        private void UpdateTweenTimeScale(float current, float tension)
        {
            // Each animate method assigns both tweens together, so checking the move tween alone
            // is enough.
            if (_currentTweenMove == null) return;

            //WARNING
            //MAGIC: what a load of rubbish, what if someone changes the max current or the load tension function? ARGH!
            float curr = (current / 90f) * 0.5f;
            float ten = tension * 0.5f;
            float val = curr + ten;

            // For example, current 45 and tension 0.5 give 0.25 + 0.25 = 0.5 and a time scale of
            // about 4.33, while zero current and zero tension keep normal speed 1.
            float timeScale = 1f + (6.6666665f * val);

            _currentTweenMove.timeScale = timeScale;
            _currentTweenScale.timeScale = timeScale;
        }
        
        /// <summary>
        /// Clears the current tweens and pulse before the callback runs, so a callback that starts
        /// the next leg on this or another item starts clean.
        /// </summary>
        private void AnimatePulseComplete(PulseData data, Action<PulseData> callback)
        {
            _currentTweenMove = null;
            _currentTweenScale = null;
            _currentPulseData = null;

            if (callback != null)
                callback(data);
        }

        /// <summary>
        /// Kill(false) stops both tweens without completing them, so no OnComplete callback fires;
        /// the pulse is then handed back to the manager.
        /// </summary>
        private void KillPulse()
        {
            if (_currentPulseData == null)
                return;
            
            _currentTweenMove.Kill(false);
            _currentTweenScale.Kill(false);

            _currentTweenMove = null;
            _currentTweenScale = null;
            
            linePulseManager.DespawnPulse(_currentPulseData);
            _currentPulseData = null;
        }

        /// <summary>
        /// Colours _currentPulseData's mesh, so each animate method assigns that field first.
        /// </summary>
        private void SetPulseColour(CableBehaviour cable)
        {
            if (cable.LoadTension.Tension == 0.0f) {
                SetMeshColour(_currentPulseData.pulseMesh, CABLE_ACTIVE);
            }
            else {
                Color32 colour = _cableGradient.Evaluate(cable.LoadTension.Tension);
                SetMeshColour(_currentPulseData.pulseMesh, colour);
            }
        }

        #endregion Line Visualisation

        #region Cables

        /// <summary>
        /// Rotates the whole item about y and rebuilds the outline and stream for the given name: a
        /// half-cell strip offset to one side, a full-cell strip, or a corner. Any other name
        /// builds no mesh; the colour call then finds nothing, but the outline child is still
        /// activated.
        /// </summary>
        private void SetCableMeshData(string meshName, float meshRotation)
        {
            // remove old to create new
            if (_meshes.ContainsKey((int)PowerVizType.CableOutline))
            {
                Mesh oldMesh = _meshes[(int)PowerVizType.CableOutline];
                Destroy(oldMesh);
                _meshes.Remove((int)PowerVizType.CableOutline);
            }

            if (_meshes.ContainsKey((int)PowerVizType.CableStream))
            {
                Mesh oldMesh = _meshes[(int)PowerVizType.CableStream];
                Destroy(oldMesh);
                _meshes.Remove((int)PowerVizType.CableStream);
            }

            GOAssembler.Modify(gameObject).SetRotation(0f, meshRotation, 0f, true);

            int entityTypeHash = _cable.Data.Type.GetHashCode();
            // Cell-width fraction per cable size; an unmatched type gives 0 and a zero-width
            // outline.
            _cableScale = entityTypeHash == CABLE_SMALL_TYPE ? 0.083333336f:
                          entityTypeHash == CABLE_MEDIUM_TYPE ? 0.16666667f :
                          entityTypeHash == CABLE_LARGE_TYPE ? CABLE_LARGE_SCALE : 0.0f;

            if (meshName == "FlowHalf")
            {
                // With a 1 × 1 cell, height is 0.5 and offsetY is -0.25, so the strip spans z from
                // -0.5 to 0, covering one half of the cell. The stream is built a quarter cell
                // wide and hidden until UpdateCable shows it.
                float width = _grid.CellWidth * _cableScale;
                float height = _grid.CellHeight * 0.5f;
                float offsetY = -height * 0.5f;
                
                CreateMesh(PowerVizType.CableOutline, MeshType.ScriptedMesh, width, height, 0, offsetY);
                CreateMesh(PowerVizType.CableStream, MeshType.ScriptedMesh, _grid.CellWidth * 0.25f, height, 0, offsetY);

                GameObject cableStream = _children[(int)PowerVizType.CableStream];
                GOAssembler.Modify(cableStream).SetActive(false);
            }
            else if (meshName == "FlowFull")
            {
                float width = (_grid.CellWidth * _cableScale);
                float height = _grid.CellHeight;

                CreateMesh(PowerVizType.CableOutline, MeshType.ScriptedMesh, width, height);
                CreateMesh(PowerVizType.CableStream, MeshType.ScriptedMesh, _grid.CellWidth * 0.25f, height);
            }
            else if (meshName == "FlowTurn")
            {
                // No stream mesh is built for a turn; the stream child is reset to unit scale and
                // hidden, and a corner stream appears only when UpdateCable sees a matching
                // meshIndex with current.
                float width = (_grid.CellWidth * _cableScale) * 2;
                float lineWidth = width * CABLE_LARGE_SCALE;//modify this for default scale 0.25
                float height = _grid.CellHeight * 0.5f + lineWidth;
                float offsetX = height * 0.5f - lineWidth;
                float offsetY = -offsetX;

                Mesh mesh = CreateCornerMesh(width, height, offsetX, offsetY);
                AddMesh(PowerVizType.CableOutline, mesh);
                _meshes.Add((int)PowerVizType.CableOutline, mesh);

                GameObject cableStream = _children[(int)PowerVizType.CableStream];
                GOAssembler.Modify(cableStream).SetScale(Vector3.one).SetActive(false);
            }

            SetMeshColour(PowerVizType.CableOutline, CABLE_OUTLINE_OFF_COLOUR);
            _children[(int)PowerVizType.CableOutline].SetActive(true);
        }

        #endregion Cables

        #region Private Functions

        /// <summary>
        /// Fills this layer's cached colour buffer with one colour and assigns it to the mesh. The
        /// buffer is reused and reallocated only when the vertex count changes, for example from 4
        /// to 8 when a straight strip becomes a corner. A layer without a mesh is ignored.
        /// </summary>
        private void SetMeshColour(PowerVizType vizType, Color32 colour)
        {
            Mesh mesh = null;
            Color32[] colours = null;
            if (!_meshes.TryGetValue((int)vizType, out mesh))
                return;

            int count = mesh.vertexCount;
            if (_colours.TryGetValue((int)vizType, out colours)) {
                if (colours.Length != count) {
                    colours = new Color32[count];
                    _colours[(int)vizType] = colours;
                }
            }
            else {
                colours = new Color32[count];
                _colours.Add((int)vizType, colours);
            }

            if (colours != null) {
                for (int i = 0; i < count; i++)
                    colours[i] = colour;

                _colours[(int)vizType] = colours;
                mesh.colors32 = colours;
            }
        }

        /// <summary>
        /// Used for pulse meshes, which are kept outside _meshes; it allocates a fresh buffer on
        /// each call.
        /// </summary>
        private static void SetMeshColour(Mesh mesh, Color32 colour)
        {
            if (mesh == null)
                return;

            int count = mesh.vertices.Length;

            Color32[] colours = new Color32[count];
            for (int i = 0; i < count; i++)
                colours[i] = colour;

            mesh.colors32 = colours;
        }

        /// <summary>
        /// Builds the layer's mesh, attaches it to that layer's child and registers it. A width or
        /// height of -1 means one grid cell for generated meshes and unit scale for the dotted
        /// circle; Circle uses width as its diameter and ignores height. The key must not already
        /// be in _meshes.
        /// </summary>
        private void CreateMesh(PowerVizType vizType, MeshType meshType, float width = -1, float height = -1, float offsetX = 0, float offsetY = 0)
        {
            GameObject go = _children[(int)vizType];

            Mesh mesh = null;
            bool scaleGO = false;
            switch (meshType) {
                case MeshType.Circle:
                    scaleGO = false;
                    mesh = CreateCircleMesh(width != -1 ? width : _grid.CellWidth, 20);
                    break;

                case MeshType.DottedCircle:
                    scaleGO = true;
                    // The dotted circle is loaded rather than generated, so its size comes from
                    // the child's x and z scale set below.
                    mesh = ResourceManager.LoadMesh("DottedLine");
                    break;

                case MeshType.ScriptedMesh:
                    mesh = CreateSimpleMesh(width != -1 ? width : _grid.CellWidth , height != -1 ? height : _grid.CellHeight, offsetX, offsetY);
                    break;
            }

            if (scaleGO) {
                go.transform.localScale = new Vector3(width != -1 ? width : 1f, go.transform.localScale.y, height != -1 ? height : 1f);
            }

            AddMesh(vizType, mesh);
            _meshes.Add((int)vizType, mesh);
        }

        /// <summary>
        /// Chooses a material per layer by appending that layer's number to "VertexColorAlpha", for
        /// example "VertexColorAlpha2700" for the cable outline. It loads each material once into
        /// the shared cache, then sets mesh and material on the layer's child.
        /// </summary>
        private void AddMesh(PowerVizType type, Mesh mesh)
        {
            string matName = "VertexColorAlpha";
            int layer = -1;
            switch (type) {
                case PowerVizType.BuildingOutline:
                    layer = 2650;
                    break;
                    
                case PowerVizType.BuildingStream:
                    layer = 2600;
                    break;
                    
                case PowerVizType.CableOutline:
                    layer = 2700;
                    break;
                    
                case PowerVizType.CableStream:
                    layer = 2750;
                    break;
                    
                case PowerVizType.Ground:
                    layer = 2550;
                    break;
            }

            if (layer != -1)
                matName += layer;

            Material mat;
            if (!materialDict.TryGetValue(matName, out mat)) {
                mat = ResourceManager.LoadMaterial(matName);
                materialDict.Add(matName, mat);
            }

            GameObject go = _children[(int)type];

            GOAssembler.Modify(go)
                .SetMesh(mesh)
                .SetMaterial(mat, true, UnityEngine.Rendering.ShadowCastingMode.On);
        }

        /// <summary>
        /// Flat quad at y 0.01 in the XZ plane, with width along x and height along z, centred on
        /// the offset; width 1 and height 0.5 give corners at x ±0.5 and z ±0.25. The two triangles
        /// share vertices 0 and 2.
        /// </summary>
        private Mesh CreateSimpleMesh(float width, float height, float offsetX = 0, float offsetY = 0, string name = "ScriptedMesh")
        {
            width *= 0.5f;
            height *= 0.5f;

            Mesh mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = new Vector3[]
            {
                new Vector3(width + offsetX, 0.01f, -height + offsetY), new Vector3(-width + offsetX, 0.01f, -height + offsetY),
                new Vector3(-width + offsetX, 0.01f, height + offsetY), new Vector3(width + offsetX, 0.01f, height + offsetY)
            };
            mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateNormals();
            return mesh;
        }

        /// <summary>
        /// L-shaped flat mesh inside a square whose side is the given height. A band of half the
        /// given width runs down the low-x edge and another along the high-z edge, split into three
        /// quads (six triangles) around the inner corner vertex 6.
        /// </summary>
        private Mesh CreateCornerMesh(float width, float height, float offsetX = 0, float offsetY = 0, string name = "ScriptedMesh")
        {
            width *= 0.5f;
            height *= 0.5f;

            Mesh mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = new Vector3[] {
                new Vector3(-height + offsetX, 0.01f, -height + offsetY), //0
                new Vector3(-height + offsetX, 0.01f, height - width + offsetY), //1
                new Vector3(-height + offsetX, 0.01f, height + offsetY), //2
                new Vector3(-height + width + offsetX, 0.01f, height + offsetY), //3
                new Vector3(height + offsetX, 0.01f, height + offsetY), //4
                new Vector3(height + offsetX, 0.01f, height - width + offsetY), //5
                new Vector3(-height + width + offsetX, 0.01f, height - width + offsetY), //6
                new Vector3(-height + width + offsetX, 0.01f, -height + offsetY) //7
            };

            // UVs map the whole square to 0..1, so the band width in UV space is the ratio of
            // halved width to halved height; 0.125 and 0.28125 give about 0.444.
            float uv = width / height;

            mesh.uv = new Vector2[]{
                new Vector2(0, 0), //0
                new Vector2(0, 1 - uv), //1
                new Vector2(0, 1), //2
                new Vector2(uv, 1), //3
                new Vector2(1, 1), //4
                new Vector2(1, 1 - uv), //5
                new Vector2(uv, 1 - uv), //6
                new Vector2(uv, 0) //7
            };
            mesh.triangles = new int[]{
                0,1,6, 6,7,0, 
                1,2,3, 3,6,1, 
                3,4,6, 4,5,6
            };
            mesh.RecalculateNormals();
            return mesh;
        }

        /// <summary>
        /// Triangle fan in the XZ plane at y 0: vertex 0 is the centre, vertex 1 sits at radius on
        /// +z, and each next vertex is the previous one rotated by 360/numOfPoints about y. Twenty
        /// points give 18° steps and 21 vertices; no UVs are set.
        /// </summary>
        private static Mesh CreateCircleMesh(float diameter, int numOfPoints)
        {
            float segmentSize = 360f / numOfPoints;
            float radius = diameter * 0.5f;

            Vector3[] vertices = new Vector3[numOfPoints + 1];
            int[] triangleList = new int[numOfPoints * 3];

            Quaternion quat = Quaternion.Euler(0, segmentSize, 0);

            vertices[0] = new Vector3(0, 0, 0);
            vertices[1] = new Vector3(0, 0, radius);

            for (int i = 0; i < numOfPoints - 1; i++)
            {
                triangleList[i * 3] = 0;
                triangleList[i * 3 + 1] = i + 1;
                triangleList[i * 3 + 2] = i + 2;

                vertices[i + 2] = quat * vertices[i + 1];
            }

            // The closing triangle joins the last rim vertex back to vertex 1, completing the
            // ring.
            triangleList[(numOfPoints - 1) * 3] = 0;
            triangleList[(numOfPoints - 1) * 3 + 1] = numOfPoints;
            triangleList[(numOfPoints - 1) * 3 + 2] = 1;

            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.triangles = triangleList;
            mesh.RecalculateNormals();
            return mesh;
        }
        #endregion Private Functions
    }
}
