/*
 * Holds one player's numeric counters, all stored as doubles, and builds them from a JSON string.
 * FromJson starts from a fresh instance whose fields are all zero and copies in only the keys the
 * JSON contains. Keys that are absent keep zero, and a null or empty string returns an all-zero
 * object without parsing.
 */
using System;

namespace DBData
{
    public class Analytics
    {
        /// <summary>
        /// DaysPlayed, DaysPlayedConsecutive and Session are read through the integer getter and
        /// widened to double. The remaining counters are read as doubles, so only those keep
        /// fractional values.
        /// </summary>
        public double DaysPlayed;
        public double DaysPlayedConsecutive;
        public double Session;
        public double PurchasesTotal;
        public double StolenGoldToLog;
        public double SpentBuildingsCoinsOnIsland;
        public double SpentBuildingsGemsOnIsland;
        public double EarnedCoinsOnIsland;
        public double EarnedCoinsOnIslandFromTreasure;
        public double EarnedCoinsOnIslandFromBank;
        public double CoinsStolenOnIsland;
        public double SpinsUsedOnIsland;
        
        public Analytics()
        {
            StolenGoldToLog = 0;
        }

        /// <summary>
        /// Every field is guarded by its own HasField check, so the order of the checks does not
        /// matter. Given a partial JSON such as {"Session":3}, the result has Session 3 and every
        /// other counter 0.
        /// </summary>
        public static Analytics FromJson(string json)
        {
            Analytics ret = new Analytics();
            // A null or empty input never reaches JSONObject.Create, so callers may pass a missing
            // value and still get a usable object.
            if(!String.IsNullOrEmpty(json))
            {
                JSONObject j = JSONObject.Create(json);
            
                if(JMng._JMng.HasField("DaysPlayed", j))
                    ret.DaysPlayed = JMng._JMng.GetIntField("DaysPlayed", j);
                if(JMng._JMng.HasField("DaysPlayedConsecutive", j))
                    ret.DaysPlayedConsecutive = JMng._JMng.GetIntField("DaysPlayedConsecutive", j);
                if(JMng._JMng.HasField("Session", j))
                    ret.Session = JMng._JMng.GetIntField("Session", j);
                // StolenGoldToLog uses the double getter, unlike the three counters above it, so a
                // stored value such as 2.5 survives unchanged.
                if(JMng._JMng.HasField("StolenGoldToLog", j))
                    ret.StolenGoldToLog = JMng._JMng.GetDoubleField("StolenGoldToLog", j);
                if(JMng._JMng.HasField("PurchasesTotal", j))
                    ret.PurchasesTotal = JMng._JMng.GetDoubleField("PurchasesTotal", j);
                if(JMng._JMng.HasField("SpentBuildingsCoinsOnIsland", j))
                    ret.SpentBuildingsCoinsOnIsland = JMng._JMng.GetDoubleField("SpentBuildingsCoinsOnIsland", j);
                if(JMng._JMng.HasField("SpentBuildingsGemsOnIsland", j))
                    ret.SpentBuildingsGemsOnIsland = JMng._JMng.GetDoubleField("SpentBuildingsGemsOnIsland", j);
                if(JMng._JMng.HasField("EarnedCoinsOnIsland", j))
                    ret.EarnedCoinsOnIsland = JMng._JMng.GetDoubleField("EarnedCoinsOnIsland", j);
                if(JMng._JMng.HasField("EarnedCoinsOnIslandFromTreasure", j))
                    ret.EarnedCoinsOnIslandFromTreasure = JMng._JMng.GetDoubleField("EarnedCoinsOnIslandFromTreasure", j);
                if(JMng._JMng.HasField("EarnedCoinsOnIslandFromBank", j))
                    ret.EarnedCoinsOnIslandFromBank = JMng._JMng.GetDoubleField("EarnedCoinsOnIslandFromBank", j);
                if(JMng._JMng.HasField("CoinsStolenOnIsland", j))
                    ret.CoinsStolenOnIsland = JMng._JMng.GetDoubleField("CoinsStolenOnIsland", j);
                if(JMng._JMng.HasField("SpinsUsedOnIsland", j))
                    ret.SpinsUsedOnIsland = JMng._JMng.GetDoubleField("SpinsUsedOnIsland", j);
            }
            
            return ret;
        }
    }
}
