/*
 * Templating is a service that holds an ordered chain of ITemplateProcessor instances and a shared
 * configuration dictionary. Each processed string passes through every processor in list order,
 * and each one's output feeds the next. FillTemplate first replaces the positional placeholders
 * "{1}", "{2}" and so on, then runs the chain. Templater is a handle with its own copy of the
 * configuration, so Configure affects only that handle. It also remembers the first text seen on
 * each TMP_Text, so later injections refill the original template rather than already-filled text.
 */
using System;
using System.Collections.Generic;
using Meve.Extensions;
using Meve.Worlds.Services;
using Slipways.General.Localizations;
using Slipways.General.UI;
using TMPro;

namespace Slipways.General.Templates
{
    public class Templater
    {
        private readonly Templating _templating;
        private readonly Dictionary<string, object> _config;
        private readonly Dictionary<object, string> _storedTemplates = new Dictionary<object, string>();
        
        public Templater(Templating templating)
        {
            _templating = templating;
            // The copy is taken now, so defaults from processors registered later are missing, and
            // Configure with their keys throws.
            _config = _templating.Configuration.MutableCopy();
        }

        public void Configure(string option, object value)
        {
            // Only option names already in the configuration may be set.
            if(!_config.ContainsKey(option))
                throw new ArgumentException("No option '" + option + "' found in templating configuration.");
            _config[option] = value;
        }

        public void InjectValues(TMP_Text textComponent, params object[] values)
        {
            // Entries are keyed by component. The stored template is never refreshed, even if the
            // component's text is changed elsewhere.
            _storedTemplates.TryGetValue(textComponent, out var template);
            if (template == null)
            {
                template = textComponent.text;
                _storedTemplates[textComponent] = template;
            }

            textComponent.text = _templating.FillTemplate(template, _config, values);
        }

        public string FillTemplate(string template, params object[] values) =>
            _templating.FillTemplate(template, _config, values);

        public string ProcessString(string str) =>
            _templating.ProcessString(str, _config);
    }
    
    public class Templating : Service
    {
        /// <summary>
        /// List order is processing order.
        /// </summary>
        private List<ITemplateProcessor> _processors = new List<ITemplateProcessor>();
        private Dictionary<string, object> _config = DefaultConfiguration();

        public IReadOnlyDictionary<string, object> Configuration => _config;
        
        public void AddProcessor(ITemplateProcessor proc)
        {
            // A processor's defaults go into the shared configuration when it is added. A null
            // from ProvideDefaults is replaced with an empty dictionary.
            _config.OverrideWith(proc.ProvideDefaults() ?? new Dictionary<string, object>());
            _processors.Add(proc);
        }

        public void AddProcessorFirst(ITemplateProcessor proc)
        {
            _config.OverrideWith(proc.ProvideDefaults() ?? new Dictionary<string, object>());
            // This processor runs before every processor registered earlier.
            _processors.Insert(0, proc);
        }
        
        private static Dictionary<string, object> DefaultConfiguration()
        {
            return new Dictionary<string, object>
            {
            };
        }
        
        /// <summary>
        /// Each call returns a new handle with a snapshot of the current configuration.
        /// </summary>
        public Templater Templater() => new Templater(this);

        public string FillTemplate(string template, params object[] values)
        {
            return FillTemplate(template, _config, values);
        }

        public string FillTemplate(string template, IReadOnlyDictionary<string, object> cfg, params object[] values)
        {
            var result = template;
            // Placeholders are 1-based, so values[0] replaces every "{1}". A null value throws on
            // ToString.
            for (int i = 0; i < values.Length; ++i) 
                result = result.Replace("{" + (i+1) + "}", values[i].ToString());
            return ProcessString(result, cfg);
        }

        public string ProcessString(string str, IReadOnlyDictionary<string, object> cfg = null)
        {
            // Null input is returned without running any processor.
            if (str == null) return null;
            cfg = cfg ?? _config;
            
            foreach(var proc in _processors)
                str = proc.Process(cfg, str);

            return str;
        }

        public string Localized(string stringID, string englishText, params object[] parameters)
        {
            var result = stringID.L(englishText, parameters);
            result = ProcessString(result);
            return result;
        }

        public string Localized(string stringID, string englishText, TextStyle style, params object[] parameters)
        {
            var result = stringID.L(englishText, parameters);
            result = ProcessString(result);
            // The style wraps the text only after all processors have run.
            result = style.Apply(result);
            return result;
        }
    }
}
