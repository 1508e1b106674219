/*
 * Decides, for each CShowAd message, whether to play an ad, and forwards the message's follow-up
 * message through onNextMsg when no ad plays. When an ad does play, the later finish, skip or fail
 * notification forwards it instead. Create must run first: it stores prefs and ads, then resolves
 * a country code from prefs or from a geolocation query. Code "NO", or a failed query, puts the
 * user in the norway group, which never plays ads. Other users get a random placement group stored
 * in prefs, and that group chooses both the placement ID and the ad interval.
 */
using UnityEngine;

using System;
using Hyper;
using Zalvivo.UI;
using SollaVik;

namespace Zalvivo 
{
    public class AdsManager : IAdsHandler
    {
        /// <summary>
        /// curGroup indexes both this array and intervals, so the two must keep the same length.
        /// </summary>
        string[] placementIDs = { "group1", "group2", "group3" };
        /// <summary>
        /// Matched by index to placementIDs; for example, group2 plays an ad on every fifth
        /// eligible call after the ad-free ones.
        /// </summary>
        int[] intervals = { 3, 5, 7 }; // show in every X match

        // Event callbacks
        Action<string> onInit = s => { };
        Action<string,int> onSkipped = (s, i) => { };
        Action<string> onFinished = s => { };
        Action<string> onFailed = s => { };

        Action<Message> onNextMsg = m => { };

        // States
        IAds ads;
        /// <summary>
        /// Stays 0 on the norway path, since Init never runs there; OnShowAd returns before reading
        /// it in that case.
        /// </summary>
        int curGroup;
        /// <summary>
        /// Counts OnShowAd calls made outside the cool-down; the first numAdFreeLevels calls never
        /// show an ad.
        /// </summary>
        int counter;
        /// <summary>
        /// Earliest Time.time at which the next ad may play. It starts at negative infinity so the
        /// first eligible call is never blocked.
        /// </summary>
        float playTime;
        /// <summary>
        /// Overwritten by every OnShowAd and held until an ad outcome or the no-ad path dispatches
        /// it.
        /// </summary>
        Message nextMessage;
        /// <summary>
        /// Holds either a placement ID or the norway group; it is passed to ads.Play and to every
        /// event callback.
        /// </summary>
        string groupName;

        IPrefs prefs;

        // Const
        const string queryURL = "http://geo.example/ip.php";
        const string prefGroupKey = "SB_AD_GROUP";
        const string prefCountryKey = "SB_COUNTRY";
        const float minWaitTime = 120f;
        const int numAdFreeLevels = 2;
        const string countryCodeNO = "NO";
        const string groupNorway = "norway";

        public AdsManager()
        {
            counter = 0;
            playTime = float.NegativeInfinity;
        }

        public void Create(IPrefs prefs, IGeolocation geolocation, IAds ads)
        {
            this.prefs = prefs;
            this.ads = ads;

            if (prefs.HasKey(prefCountryKey))
            {
                if (IsNorwegian(prefs.GetString(prefCountryKey)))
                {
                    groupName = groupNorway;
                }
                else
                {
                    Init();
                }
            }
            else
            {
                geolocation.SetURL(queryURL).QueryGeoData(OnGeoError, OnGeoSuccess);
            }
        }

        /// <summary>
        /// Stores "NO", so on later launches the stored key routes this user to the ad-free group
        /// without another query.
        /// </summary>
        void OnGeoError()    /// If error
        {
            prefs.SetString(prefCountryKey, countryCodeNO);
            groupName = groupNorway;
        }

        /// <summary>
        /// The stored code lets later launches skip the geolocation query entirely.
        /// </summary>
        void OnGeoSuccess(GeoData geoData)    /// If try success
        {
            prefs.SetString(prefCountryKey, geoData.countryCode);

            if (geoData.countryCode == countryCodeNO)
            {
                groupName = groupNorway;
            }
            else
            {
                Init();
            }
        }

        /// <summary>
        /// Reuses the stored group when there is one. Otherwise Random.Range picks an index from 0
        /// up to, but not including, the array length and stores it; onInit then fires with the
        /// placement ID.
        /// </summary>
        void Init()
        {
            curGroup = GetGroup(prefGroupKey);

            if (curGroup < 0)
            {
                curGroup = SetGroup(prefGroupKey, placementIDs.Length);
            }

            groupName = placementIDs[curGroup];
            onInit(groupName);
        }

        public void OnShowAd(CShowAd msg)
        {
            nextMessage = msg.nextMessage;

            if (IsNorwegian(prefs.GetString(prefCountryKey)))
            {
                DispatchNextMsg();
                return;
            }

            if (counter < numAdFreeLevels)
            {
                counter++;
                DispatchNextMsg();
            }
            else
            {
                // A positive value means the cool-down is still running. The call returns before
                // counter++, so calls during the cool-down do not count toward the interval.
                var time = playTime - Time.time;
                if (time > 0f)
                {
                    DispatchNextMsg();
                    return;
                }

                int value = counter - numAdFreeLevels;
                counter++;

                // For example, with interval 3 and no cool-down active, counter 2 gives value 0
                // and an ad plays; counter 3 and 4 give 1 and 2 and skip the ad; counter 5 gives 3
                // and plays again.
                if (value % intervals[curGroup] == 0)
                {
                    // A false result from Play falls through to the dispatch below, so the flow
                    // continues without an ad.
                    if (ads.Play(groupName))
                    {
                        playTime = Time.time + minWaitTime;
                        return;
                    }
                }

                DispatchNextMsg();
            }
        }

        /// <summary>
        /// Removing the delegate before adding it keeps a single copy when the same delegate is
        /// registered twice; the other subscription methods do the same.
        /// </summary>
        public void OnInit(Action<string> callback)
        {
            onInit -= callback;
            onInit += callback;
        }

        public void OnAdFinished()
        {
            onFinished(groupName);
            DispatchNextMsg();
        }

        public void OnAdFinished(Action<string> callback)
        {
            onFinished -= callback;
            onFinished += callback;
        }

        public void OnAdSkipped()
        {
            onSkipped(groupName, GetDisplayTime());
            DispatchNextMsg();
        }

        public void OnAdSkipped(Action<string, int> callback)
        {
            onSkipped -= callback;
            onSkipped += callback;
        }

        public void OnAdFailed()
        {
            onFailed(groupName);
            DispatchNextMsg();
        }

        public void OnAdFailed(Action<string> callback)
        {
            onFailed -= callback;
            onFailed += callback;
        }

        public void OnNextMessage(Action<Message> callback)
        {
            onNextMsg -= callback;
            onNextMsg += callback;
        }

        int GetDisplayTime()
        {
            // Seconds since the last ad began; playTime is set to its start plus the cool-down.
            return (int)(Time.time - (playTime - minWaitTime));
        }

        /// <summary>
        /// Returns -1 to mean no group has been stored yet, which makes Init pick a new one.
        /// </summary>
        int GetGroup(string key)
        {
            if (prefs.HasKey(key))
            {
                return prefs.GetInt(key);
            }

            return -1;
        }

        int SetGroup(string key, int max)
        {
            int value = UnityEngine.Random.Range(0, max);
            prefs.SetInt(key, value);
            return value;
        }

        bool IsNorwegian(string code)
        {
            return code == countryCodeNO;
        }

        /// <summary>
        /// Does nothing when the CShowAd message carried no follow-up message.
        /// </summary>
        void DispatchNextMsg()
        {
            if (nextMessage != null)
            {
                onNextMsg(nextMessage);
            }
        }
    }
}
