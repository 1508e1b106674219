/*
 * Runs scoring for the level in play: once subscribed to the level manager's update it moves a
 * 0..1 progress value each tick, up while every circuit's frequency is stable and down when it
 * strays, with fixed penalties for unpowered consumers and overloaded cables. From elapsed time
 * and cables built it works out stars and a score, and at full progress it pauses time and
 * dispatches NGameOver as won. Each tick it also dispatches NScoreUpdated, and NProgressUpdated,
 * NTriggerProgressAudio and a hint text when they change. NSetupComplete must arrive first, since
 * level loading and Update use the modules it supplies, and NLevelLoaded must precede Update,
 * which reads currentLevel.
 */
using SollaVik;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Zalvivo.Managers
{
	public class ScoreManager
	{
        private float progressSpeed = 0.1F;
        /// <summary>
        /// Fixed per-tick penalties; they are applied after the rate is scaled by deltaTime, so
        /// their cost per second depends on the frame rate.
        /// </summary>
        private float overloadedPenalty = 0.0005F;
        private float unpoweredPenalty = 0.001F;

        private float progress;
        private float delta;
        private float currentTime;
        private int stars = 3;
        private float maxScore = 1000000F;

        /// <summary>
        /// Divides the level's resourcesPenalty into a per-cable penalty in OnLevelLoaded.
        /// </summary>
        private int availableResources = 10;
        private float minScore = 10000F;
        private float resourcesPenalty = 0.2F;
        private float maxPenalty = 0.5F;

        private float perfectProgressTime = 30F;                

        private NScoreUpdated scoreUpdated;
        private NGameOver gameOver;
        private NProgressUpdated progressUpdated;
        
        private List<IConsumer> consumers;        
        private EntityManager entityManager;
        private CircuitMonitor circuitMonitor;
        private LevelManager levelManager;
        private Level currentLevel;

        private float score;
        private int resourcesBuilt;

        private int lastProgressAudio;
        private int progressAudios = 20;
        /// <summary>
        /// Reused message; sent only when progress crosses into another of the progressAudios
        /// sections.
        /// </summary>
        NTriggerProgressAudio progressAudio = new NTriggerProgressAudio();

		private List<CableBehaviour> cables;
        List<CircuitData> circuitData;
		

        /// <summary>
        /// Digits of the not-connected count, written by ConvertToChars and prepended to the first
        /// hint.
        /// </summary>
        private char[] connectCount;
		private string[] hints;
		
        private int curHint;
        private int prevHint;

        private uint notConnectedCount;

        public ScoreManager()
        {
			cables = new List<CableBehaviour>(50);
            connectCount = new char[4];
			hints = new string[7];
			// Hint texts arrive through localization callbacks; a hint stays null until its
			// callback has run.
			SollaVik.Loc.Get(2010, delegate(string str) {
				hints[0] = str;
			});
			SollaVik.Loc.Get(2011, delegate(string str) {
				hints[1] = str;
			});
			SollaVik.Loc.Get(2012, delegate(string str) {
				hints[2] = str;
			});
			SollaVik.Loc.Get(2013, delegate(string str) {
				hints[3] = str;
			});
			SollaVik.Loc.Get(2014, delegate(string str) {
				hints[4] = str;
			});
			SollaVik.Loc.Get(2015, delegate(string str) {
				hints[5] = str;
			});
			SollaVik.Loc.Get(2016, delegate(string str) {
				hints[6] = str;
			});

            curHint = 0;
            // Starting at -1 matches the no-hint value of curHint, so no hint text is built until
            // a problem appears.
            prevHint = -1;

            this.progress = 0;
            this.delta = 0;

            // The same message object is updated and redispatched for the whole session.
            this.scoreUpdated = new NScoreUpdated();            
            this.scoreUpdated.progress = this.progress;
			this.scoreUpdated.delta = this.delta;
            this.scoreUpdated.isActive = false;            
            this.scoreUpdated.time = this.currentTime;
            this.scoreUpdated.stars = this.stars;
            this.scoreUpdated.score = this.score;
            this.scoreUpdated.status = GenericStatus.NONE;
            this.scoreUpdated.hint = string.Empty;
            

            this.gameOver = new NGameOver();
            this.progressUpdated = new NProgressUpdated();
            this.consumers = new List<IConsumer>(20);            

            SollaVik.Messenger.AddListener<NLevelUnloading>(OnLevelUnloading);
            SollaVik.Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
            SollaVik.Messenger.AddListener<NPlayLevel>(OnPlayLevel);            
            SollaVik.Messenger.AddListener<NPlacedEntity>(OnBuildEntity);            
            SollaVik.Messenger.AddListener<NSetupComplete>(OnSetupComplete);
        }

        private void OnSetupComplete(NSetupComplete msg)
        {
            this.levelManager = msg.modules.level;
            this.entityManager = msg.modules.entities;
            this.circuitMonitor = msg.modules.simulator.CircuitMonitor;
        }

        private void OnLevelLoaded(NLevelLoaded msg)
        {
            this.stars = 3;
			this.currentTime = 0;
			this.progress = 0;
			this.resourcesBuilt = 0;
			this.score = 0;
			this.prevHint = -1;

            this.currentLevel = this.levelManager.CurrentLevel;
            this.maxScore = this.currentLevel.levelData.maximumScore;
		    this.minScore = this.currentLevel.levelData.minimumScore;
            this.maxPenalty = this.currentLevel.levelData.maximumPenalty;
            // Spreads the level's resource penalty over availableResources: 0.5 / 10 gives 0.05
            // per cable built.
            this.resourcesPenalty = this.currentLevel.levelData.resourcesPenalty / this.availableResources;

			this.scoreUpdated.progress = 0;
			this.scoreUpdated.delta = 0;
			this.scoreUpdated.isActive = true;
			this.scoreUpdated.time = this.currentTime;
			this.scoreUpdated.stars = this.stars;
			this.scoreUpdated.score = this.score;
            this.scoreUpdated.hint = string.Empty;

			SollaVik.Messenger.Dispatch(scoreUpdated);
        }

        private void OnPlayLevel(NPlayLevel msg)
        {            
            // Update runs only from the level manager's OnUpdate event, added here and removed on
            // unload or on winning.
            this.levelManager.OnUpdate += Update;
        }

		private void OnLevelUnloading(NLevelUnloading msg)
        {                        
            this.currentLevel = null;

			this.currentTime = 0;
			this.progress = 0;
			this.score = 0;

			// Stars are not reset here; OnLevelLoaded sets them back to 3.
			this.scoreUpdated.progress = 0;
			this.scoreUpdated.delta = 0;
			this.scoreUpdated.isActive = false;
			this.scoreUpdated.time = this.currentTime;
			this.scoreUpdated.score = this.score;
            this.scoreUpdated.hint = string.Empty;

			SollaVik.Messenger.Dispatch(scoreUpdated);

            this.levelManager.OnUpdate -= Update;           
		}
        
        private void OnBuildEntity(NPlacedEntity msg)
        {            
            // Only cables count as built resources for the score penalty.
            if(msg.entity.Data.Type.GetBaseType() == EntityType.CABLE)
            {
                this.resourcesBuilt++;
            }      
        }

        public void Update()
        {
            // Paused time freezes progress, score and hints because the whole tick is skipped.
            if (HyperTime.paused)
            {
                return;
            }

            this.currentTime += HyperTime.deltaTime;

            // Read every tick from the current level, so the level must be loaded; 30 seconds
            // gives a speed of 1/30 progress per second.
            this.perfectProgressTime = this.currentLevel.levelData.perfectProgressTime;

            this.progressSpeed = 1f / this.perfectProgressTime;
            this.scoreUpdated.delta = 0; 

            // Get all the consumers on the board ----
            this.consumers.Clear();
			this.entityManager.GetEntitiesOnBoard<IConsumer>(ref this.consumers);
            // With no consumers at all the board counts as not fully powered.
            bool allConsumersPowered = this.consumers.Count > 0;
            int n = this.consumers.Count;
            notConnectedCount = 0;

            for (int i = 0; i < n; i++)
            {
                IConsumer consumer = this.consumers[i];
                // A consumer with a non-null Ground or switched off counts as unpowered and raises
                // the not-connected count used by the hints.
                if (((ICircuitEntityBehaviour)consumer).Ground != null || consumer.Data.On == false)
                {
                    allConsumersPowered = false;
                    notConnectedCount++;
                }
            }

			// Update circuits and htz monitor ----			
			int count = 0;
            float totalDeltaHtz = 0;            
            bool hzIsStable = true;
            bool isOverLimit = false;
            bool isUnderLimit = false;
            circuitData = this.circuitMonitor.GetCircuits();
            int circuitCount = circuitData.Count;
            
            for (int i = 0; i < circuitCount; i++)
            {
                CircuitData c = circuitData[i];
                HzMonitor.HzBalanceStatus status = HzMonitor.GetStatus(c.Hz);

                if (status == HzMonitor.HzBalanceStatus.Under || status == HzMonitor.HzBalanceStatus.Over)
                {                    
                    hzIsStable = false;
                }

				// Deviation from the perfect frequency is clamped to the monitor's range and
				// halved, then summed as an absolute value for averaging.
				float deltaHtz = Mathf.Clamp(c.Hz - HzMonitor.perfectHz, 
                                             HzMonitor.minHz - HzMonitor.perfectHz, 
				                             HzMonitor.maxHz - HzMonitor.perfectHz) / 2f;
                
                if (c.Hz < HzMonitor.underProduction)
                {
                    isUnderLimit = true;
                }
                else if (c.Hz > HzMonitor.overProduction)
                {
                    isOverLimit = true;
                }

                totalDeltaHtz += Mathf.Abs(deltaHtz);
                count++;
            }
            
            int numOverloadedLines = this.GetNumOverloadedLines();
            bool anyOverloadedLine = numOverloadedLines > 0;

			// End of circuit/overload data ----
            
            
            if (count > 0)
            {                
				totalDeltaHtz = totalDeltaHtz / (float)count;
			}
            else
            {
                // With no circuits the deviation is set to 2, well above the 0.3 dead zone, so
                // progress falls.
                totalDeltaHtz = 2; // generate penalty for not having  a HTZ level dueo to no conenction
            }
            
            // Stable gives the full rate; an average deviation under 0.3 holds progress; above it
            // the rate goes negative, e.g. deviation 1.0 at speed 1/30 gives (0.7 × 1.42) × -1/30
            // ≈ -0.033 per second.
            if(hzIsStable)
            {
                this.delta = this.progressSpeed;
            }
            else if(totalDeltaHtz < 0.3f)
            {
                this.delta = 0F;
            }
            else
            {
                this.delta = (totalDeltaHtz - 0.3f ) * 1.42f * -this.progressSpeed;                                
            }

            // A positive rate below a third of progressSpeed is raised to that third.
            if(this.delta > 0 && this.delta < this.progressSpeed / 3.0f )
            {
                this.delta = this.progressSpeed / 3.0f;
            }              

            if (  this.delta != 0)
            {
                // Turns the per-second rate into this tick's change.
                this.delta *= HyperTime.deltaTime;
            }            

			// apply penalties                        
			if (this.delta >= -this.unpoweredPenalty && !allConsumersPowered)
            {
                this.delta = -this.unpoweredPenalty;                
            }

            if (this.delta >= -this.overloadedPenalty && anyOverloadedLine)
            {
                this.delta = -this.overloadedPenalty;
            }

            // Limits the drop to the current progress: progress 0.0003 and delta -0.001 turns
            // delta into -0.0003, leaving progress at 0.
            if (this.progress + this.delta < 0 )
            {
                this.delta -= this.progress + this.delta;
            }

            this.progress += this.delta;
            
            if (this.delta != 0)
            {                
				this.progressUpdated.delta = this.delta;
                this.progressUpdated.value = this.progress;
                SollaVik.Messenger.Dispatch(this.progressUpdated);
            }
                      
            // Stars depend only on elapsed time against the level's thresholds, not on progress.
            if (this.currentTime <= this.currentLevel.levelData.threeStarTime)
            {
                this.stars = 3;
            }
            else if (this.currentTime <= this.currentLevel.levelData.twoStarTime)
            {
                this.stars = 2;
            }
            else
            {
                this.stars = 1;
            }

            this.score = this.calculateScore();


            // The win clamps progress to 1, stops further updates and pauses time before NGameOver
            // is sent; the final NScoreUpdated below still goes out this tick.
            if (this.progress >= 1f)
            {
                this.progress = 1;                
                this.levelManager.OnUpdate -= Update;
                HyperTime.Pause();

                this.gameOver.time = this.currentTime;
                this.gameOver.status = GenericStatus.WON;
                this.gameOver.stars = this.stars;
                this.gameOver.score = this.score;                
                SollaVik.Messenger.Dispatch(this.gameOver);
            }

            this.scoreUpdated.progress = this.progress;
            this.scoreUpdated.delta = this.delta;
            this.scoreUpdated.time = this.currentTime;
            this.scoreUpdated.stars = this.stars;
            this.scoreUpdated.score = this.score;            

            // Progress is cut into 20 sections, e.g. 0.26 falls in section 5; sequenceDelta is
            // negative when progress drops back into a lower section.
            int progressAudioSection = Mathf.FloorToInt(progress * this.progressAudios);

            if(progressAudioSection != this.lastProgressAudio)
            {
                this.progressAudio.value = this.progress;
                this.progressAudio.sequence = progressAudioSection;
                this.progressAudio.sequenceMax = this.progressAudios;
                this.progressAudio.sequenceDelta = progressAudioSection - this.lastProgressAudio;
                SollaVik.Messenger.Dispatch(this.progressAudio);
                this.lastProgressAudio = progressAudioSection;
            }


            // Update hint message            

            if (notConnectedCount > 1)
            {
                curHint = 0;
            }
            else if (notConnectedCount == 1)
            {
                curHint = 1;
            }
            else if (numOverloadedLines == 1)
            {
                curHint = 2;
            }
            else if (anyOverloadedLine)
            {
                curHint = 3;
            }
            else if (isUnderLimit && isOverLimit == true )
            {
                curHint = 4;
            }
            else if (isUnderLimit == true)
            {
                curHint = 5;
            }            
            else if ( isOverLimit == true)
            {
                curHint = 6;
            }
            else
            {
                curHint = -1;
            }

            // Hint text is rebuilt only when the hint index changes, so the count in hint 0 is not
            // refreshed while that hint stays shown.
            if (curHint != prevHint)
            {
                this.AddHint();
            }

            SollaVik.Messenger.Dispatch(this.scoreUpdated);
        }

        private void AddHint()
        {
            string hint = string.Empty;

            // Hint 0 gets the count of unconnected consumers in front of its text; hint -1 leaves
            // the text empty.
            if(curHint == 0)
            {
                ConvertToChars(notConnectedCount, connectCount);
                StringBuilder sb = new StringBuilder(string.Empty, 60);
                sb.Append(connectCount);
                sb.Append(hints[curHint]);
                hint = sb.ToString();
            }            
            else if (curHint >= 0)
            {
                hint = hints[curHint];
            }
            
			this.scoreUpdated.hint = hint;
            prevHint = curHint;
        }

		/// <summary>
		/// Clears the buffer to '\0', then writes the digits right-aligned from the last index: 12
		/// in a 4-char buffer gives '\0','\0','1','2'. Zero is written as '0' at index 0 instead.
		/// </summary>
		private char[] ConvertToChars(uint value, char[] buffer)
		{
			int charsSet = 0;
			int strLength = buffer.Length;
			for (int idx = 0; idx < strLength; idx++)
			{
				buffer[idx] = '\0';
			}
			if (value == 0)
			{
				buffer[charsSet] = '0';
				return buffer;
			}
			int firstIndex = charsSet + strLength - 1;
			int currentIndex = firstIndex;
			do
			{
				buffer[currentIndex] = (char)('0' + value % 10);
				value /= 10;
				currentIndex--;
			} while (value != 0);

			return buffer;
		}

		private int CountDigits(uint value)
		{
			var digits = 0;
			uint i;
			do
			{
				digits++;
				i = (value = value / 10);
			} while (i >= 1);
			return digits;
		}

		private int GetNumOverloadedLines()
		{
			this.cables.Clear();
			this.entityManager.GetEntitiesOnBoard<CableBehaviour>(ref this.cables);

			int count = 0;
			for (int i = 0, n = this.cables.Count; i < n; i++)
			{
				// Any positive load tension counts, including the 0.01 that CableUpdater leaves
				// after an overload.
				if ((float)this.cables[i].LoadTension > 0)
					count++;
			}

			return count;
		}

        /// <summary>
        /// Time factor falls linearly from maxScore at 0 to minScore at twice twoStarTime, then is
        /// cut by the cable penalty: max 1,000,000, min 10,000, twoStarTime 60 and time 60 give
        /// 505,000, and 4 cables at 0.05 each (factor 0.8) give 404,000.
        /// </summary>
        private float calculateScore()
        {
            float maxTime = this.currentLevel.levelData.twoStarTime * 2;
            float timePunishment = (1F - Mathf.Clamp01(this.currentTime / maxTime)) * (this.maxScore - this.minScore) + this.minScore;
            float resPenalty = 1F - Mathf.Clamp(this.resourcesBuilt * this.resourcesPenalty, 0, this.maxPenalty);

            float newScore = Mathf.Clamp(timePunishment * resPenalty, 0, this.maxScore);

            return Mathf.Floor(newScore);
        }

        public float Progress
        {
            get
            {
                return this.progress;
            }
        }

        public float ProgressDelta
        {
            get 
            { 
                return this.delta; 
            }
        }

        public float Score
        {
            get
            {
                return this.score;
            }
        }

        public float Time
        {
            get
            {
                return this.currentTime;
            }
        }

        /// <summary>
        /// Fixed at 3, the stars set on level load and the most Update can award.
        /// </summary>
        public int MaxStars
        {
            get
            {
                return 3;
            }
        }
	}
}
