/*
 * Plays a fixed level through messages. Once setup completes, it loads a named level. When that
 * level loads, it shows the small transmission tower cable button and starts play. It then places
 * one cable per second along two hard-coded paths, connecting the last cable of each path, and
 * afterwards sets one producer's production percentage. On game over it resets the path counters
 * and reloads the same level after three seconds. Each broken-down entity closes the event card
 * after three seconds. Every wait runs on CoroutineHelper's instance rather than on this
 * component.
 */
using System.Collections;
using System.Collections.Generic;
using Zalvivo.Data;
using SollaVik;
using Zalvivo.Behaviours.Entities;

namespace Zalvivo
{
    public class AutoPlayer : UnityEngine.MonoBehaviour
    {

        /// <summary>
        /// One scripted path: the coordinate just before the first cable, the cable coordinates in
        /// placement order, and an offset added to the last cable's coordinate to give the
        /// connection target.
        /// </summary>
        private class Line
        {
            public Sim.Point start;
            public Sim.Point[] line;
            public Sim.Point end;
        }

        private Line[] lines;
        /// <summary>
        /// curLine indexes lines and curCable indexes that line's points; BuildLine advances them
        /// together, and RestartLevel resets both to zero.
        /// </summary>
        private int curLine;
        private int curCable;

        /// <summary>
        /// Set from NSetupComplete; BuildLine and IncreaseProduction read entities through it, so
        /// setup must have run before a level load triggers building.
        /// </summary>
        private ModuleRefs mods;

        private string levelName;

        void Awake()
        {
            levelName = "20_puzzle3";

            curCable = 0;
            curLine = 0; 

            lines = new Line[2];
            lines[0] = new Line();
            lines[0].start = new Sim.Point(17, 19);
            lines[0].end = Sim.Point.right;
            lines[0].line = new Sim.Point[] {
                new Sim.Point(18, 19),
                new Sim.Point(18, 18),
                new Sim.Point(19, 18),
                new Sim.Point(19, 19),
                new Sim.Point(20, 19),
                new Sim.Point(20, 18),
                new Sim.Point(21, 18),
                new Sim.Point(21, 19)};
            

            lines[1] = new Line();
            lines[1].start = new Sim.Point(22, 19);
            lines[1].end = Sim.Point.up;
            lines[1].line = new Sim.Point[] {
                new Sim.Point(22, 18),
                new Sim.Point(22, 17),
                new Sim.Point(21, 17),
                new Sim.Point(20, 17),
                new Sim.Point(19, 17),
                new Sim.Point(18, 17),
                new Sim.Point(17, 17),
                new Sim.Point(17, 18)};

            Messenger.AddListener<NSetupComplete>(OnSetupComplete, null);
            Messenger.AddListener<NLevelLoaded>(OnLevelLoaded, null);
            Messenger.AddListener<NBreakDownEntity>(OnOverload, null);
            Messenger.AddListener<NGameOver>(OnGameOver, null);
        }

        void OnGameOver(NGameOver msg)
        {
            CoroutineHelper.instance.StartCoroutine(RestartLevel());
        }

        IEnumerator RestartLevel()
        {
            yield return new UnityEngine.WaitForSeconds(3f);
            curCable = 0;
            curLine = 0;

            // Requests the stored levelName again with type CURRENT and the pause menu hidden.
            Messenger.Dispatch(new CLoadLevel(levelName)
            {
                type = GenericStatus.CURRENT,
                showPauseMenu = false
            });
        }

        void OnOverload(NBreakDownEntity msg)
        {
            CoroutineHelper.instance.StartCoroutine(CloseEventCard());
        }

        IEnumerator CloseEventCard()
        {
            yield return new UnityEngine.WaitForSeconds(3f);

            Messenger.Dispatch(new CCloseEventCard());
        }

        void OnLevelLoaded(NLevelLoaded msg)
        {
            Messenger.Dispatch(new CToggleCableButton()
            {
                type = CurrencyType.TRANSMISSION_TOWER_SMALL,
                hide = false
            });
            Messenger.Dispatch(new CPlayLevel());

            // Building resumes from whatever curLine and curCable hold, which is 0 and 0 on the
            // first load and after RestartLevel.
            CoroutineHelper.instance.StartCoroutine(BuildLine());
        }

        IEnumerator BuildLine()
        {
            yield return new UnityEngine.WaitForSeconds(1);

            // Each call places exactly one cable and then schedules the next call, so one cable
            // appears after each one-second wait.
            var line = lines[curLine];

            var curCoord = line.line[curCable];

            Interfaces.ICircuitEntityBehaviour neighbour = null;
            var nCoord = curCable != 0 ? line.line[curCable - 1] : line.start;
            mods.entities.GetEntityAt(nCoord, out neighbour);

            Messenger.Dispatch(new CAddEntity()
            {
                type = EntityType.CABLE | EntityType.SMALL,
                coord = curCoord,
                neighbour = neighbour
            });

            Interfaces.ICircuitEntityBehaviour added = null;
            
            // Read back after dispatching so that the connect step below can pass the placed cable
            // as its entity.
            mods.entities.GetEntityAt(curCoord, out added);
            
            // Only a path's last cable is connected, to its own coordinate plus the line's end
            // offset.
            if(curCable == line.line.Length - 1)
            {
                Messenger.Dispatch(new CConnectCable()
                {
                    mode = GenericStatus.CONNECT,
                    coord = curCoord + line.end,
                    entity = added,
                });
            }

            ++curCable;

            if(curCable >= line.line.Length)
            {
                curCable = 0;
                ++curLine;
            }
            

            // Once curLine reaches 2, no more cables are placed and the production step runs once.
            if (curLine < lines.Length) CoroutineHelper.instance.StartCoroutine(BuildLine());
            else              CoroutineHelper.instance.StartCoroutine(IncreaseProduction());
        }

        IEnumerator IncreaseProduction()
        {
            yield return new UnityEngine.WaitForSeconds(1);

            ProducerBehaviour prod = null;
            if(mods.entities.GetEntityAt(17f, 19f, out prod))
            {
                prod.Data.ProductionPercentage = 0.6f;
            }
        }

        void OnSetupComplete(NSetupComplete msg)
        {
            // The modules are stored before the level is requested, because the later load handler
            // and coroutines read entities through them.
            this.mods = msg.modules;
            // Loaded once the menu has come in, as a player would pick it: the level's panel then replaces the menu.
            LevelServer.WaitForMenuLoaded(() => mods.level.LoadLevelFromName(this.levelName));
        }
    }
}
