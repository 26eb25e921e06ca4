namespace Slipways.General.Generating
{
    using Meve.Collections;
    using Meve.Randomizing;
    using System;
    using System.Collections.Generic;

    /**
    * Yeah, there was probably already something built-in for this, however the algorithm I
    * had in mind for this is a bit better: it's highly unlikely that the same option will
    * repeat multiple times in a row, and it also maintains the weighted distribution even
    * through a few statistical oscillations.
    * <p>
    * In practice this is very simple: we cycle through all options in an order determined
    * by weights, but with a slight randomization but not much. We preserve a prefix of some
    * part of the options that repeat right away in the new iteration.
    */
    public class WeightedRandom<TResult>
    {
        /// <summary>
        /// repeatPrevention is the rejection chance right after a pick, falling by repeatCooldown
        /// per draw since then. Outlier rejection starts once an option's share exceeds (1 +
        /// outlierPrevention) times its weight share, e.g. 2x with 1 and grows from there; the
        /// default 1000 turns it off in practice.
        /// </summary>
        public class Settings
        {
            public float repeatPrevention = 0.0f;
            public float repeatCooldown = 0.0f;
            public float outlierPrevention = 1000;
        }
        
        
        
        List<TResult> _options = new List<TResult>();
        Dictionary<TResult, int> _weights = new Dictionary<TResult, int>();

        IRNG _rng;
        Settings _settings;
        
        int _totalReturned = 0;
        DefaultDict<TResult, int> _countSoFar = new DefaultDict<TResult, int>(0);
        DefaultDict<TResult, int> _lastOccurence = new DefaultDict<TResult, int>(-1000);
        
        (TResult, int)? _undo;

        public int OptionCount => _weights.Count;
        
        
        
        public WeightedRandom(IRNG rng)
        {
            _rng = rng;
            _settings = new Settings();
        }

        public void Configure(Settings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Weight is the number of copies in the pick pool; zero or negative adds none. Adding the
        /// same option again adds more copies but _weights keeps only the last weight.
        /// </summary>
        public void AddOption(TResult option, int weight)
        {
            for (int i = 0; i < weight; i++) _options.Add(option);

            _weights[option] = weight;
        }
        
        public void AddOptions(Dictionary<TResult, int> options)
        {
            foreach (var item in options)
            {
                AddOption(item.Key, item.Value);
            }
        }
        
        public TResult Next()
        {
            // After 50 rejections it gives up and returns an unfiltered pick, which updates no
            // counts.
            int attempts = 50;
            while (attempts-- > 0)
            {
                TResult tentative = _rng.Pick(_options);

                int sinceLast = _totalReturned - _lastOccurence[tentative];
                float repProb = _settings.repeatPrevention - _settings.repeatCooldown * sinceLast;
                if (_rng.WithProbability(repProb)) continue;
                
                float totalShare = _weights[tentative] / (float) _options.Count;
                // On the first draw this is 0/0 = NaN, the outlier check is skipped, and the pick
                // is accepted unless the repeat check rejects it.
                float outlierRate = _countSoFar[tentative] / (float) _totalReturned;
                float overhang = (outlierRate / totalShare) - 1.0f;

                float outProb = (overhang - _settings.outlierPrevention) / _settings.outlierPrevention;
                if (_rng.WithProbability(outProb)) continue;
                
                // accept this result
                _undo = (tentative, _lastOccurence[tentative]);
                _totalReturned += 1;

                _lastOccurence[tentative] = _totalReturned;
                _countSoFar[tentative] += 1;
                
                return tentative;
            }
            
            UnityEngine.Debug.LogWarning("Weighted options falling back on pure RNG.");
            return _rng.Pick(_options);
        }

        /// <summary>
        /// Undoes the counters of the last accepted Next; call at most once per Next, and never
        /// after a fallback pick, which stores nothing.
        /// </summary>
        public void ReturnLastResult()
        {
            if (_undo != null)
            {
                var (result, beforeLast) = _undo.Value;
                _totalReturned -= 1;
                _lastOccurence[result] = beforeLast;
                _countSoFar[result] -= 1;
                _undo = null;
            }
            else throw new InvalidOperationException("No undo data - either no element" 
                                                     + " to return, or tried to return more than one element in a row.");
        }
    }
}
