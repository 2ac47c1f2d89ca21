using BelveTra.CollectionExtensions;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.SmartTags.BusinessLogic.Model.Rule
{
    /// <summary>
    /// Обертка для правила.
    /// </summary>
    public class TaggingRuleWrapper : ModelWrapper<TaggingRule>
    {
        #region Fields

        CustomTabControlHeaderColor _customListHeaderColor;

        readonly IEventAggregator _eventAggregator = new EventAggregator();

        #endregion

        #region Constructors

        /// <summary>
        /// Child wrappers reuse the parent's aggregator so one settings change recolors both the
        /// child and the group; without an argument the wrapper keeps its own private aggregator.
        /// </summary>
        private TaggingRuleWrapper(TaggingRule model, IEventAggregator eventAggregator = null)
            : base(model)
        {
            if (eventAggregator != null)
            {
                _eventAggregator = eventAggregator;
            }

            InitializeColors();
        }

        /// <summary>
        /// Wraps a group of rules: the first model becomes this wrapper's own model, and every
        /// model gets a child wrapper sharing this wrapper's event aggregator. An empty list gives
        /// a null model, and the swallowed exception leaves InnerTaggingRules null.
        /// </summary>
        public TaggingRuleWrapper(List<TaggingRule> models)
            : base(models.FirstOrDefault())
        {
            try
            {
                // Tagging details must publish on the same aggregator this wrapper subscribes to,
                // otherwise a change in a detail would not refresh the group header color.
                models.ForEachExt(x => x.TaggingDetails.ForEachExt(y => y.SetEventAggregator(_eventAggregator)));
                InnerTaggingRules = models.Select(x => new TaggingRuleWrapper(x, _eventAggregator)).ToList();
                InitializeColors();
            }
            catch { }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Свойство для доступа к списку внутренних правил.
        /// </summary>
        public List<TaggingRuleWrapper> InnerTaggingRules { get; set; }

        public CustomTabControlHeaderColor CustomListHeaderColor
        {
            get
            {
                return _customListHeaderColor;
            }
            set
            {
                _customListHeaderColor = value;
                OnPropertyChanged(nameof(CustomListHeaderColor));
            }
        }

        #endregion

        #region Methbods

        private void InitializeColors()
        {
            // Сброс цвета заголовков вложенных в списки элементов при изменении состояния тегов
            _eventAggregator.GetEvent<TaggingNodeSettingChanged>().Subscribe(TaggingSettingChanged);

            // Подсвечивание заголовков списков, если они, либо их вложенные подузлы содержат заполненные данные
            SetTreeViewNodeColor();
        }

        /// <summary>
        /// Подсвечивание заголовка списка, если он, либо его вложенные подузлы содержат заполненные данные
        /// </summary>
        private void SetTreeViewNodeColor()
        {
            // Подсвечивание заголовка списка, если он содержит заполние данные
            CustomListHeaderColor = Model.HasAnyTagFamilySet() ? CustomTabControlHeaderColor.AquaMarine : CustomTabControlHeaderColor.Normal;

            // Подсвечивание заголовка списка, если его вложенные подузлы содержат заполние данные
            // (т.е. если хоть один внутри списка, он виден на интерфейсе снаружи списка)
            if (InnerTaggingRules != null)
            {
                // Overrides the header color set from the own model just above, so a wrapper
                // holding inner rules is highlighted only by its children and never by its own
                // model alone.
                CustomListHeaderColor = InnerTaggingRules.Any(r => r.Model.HasAnyTagFamilySet()) ? CustomTabControlHeaderColor.AquaMarine : CustomTabControlHeaderColor.Normal;
            }
        }

        /// <summary>
        /// Изменение цвета заголовков элементов, которые отражены в списке, в зависимости от состояния правил (которые внутри элементов)
        /// </summary>
        private void TaggingSettingChanged()
        {
            SetTreeViewNodeColor();
        }

        /// <summary>
        /// Метод для получения правил.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TaggingRule> GetRules()
        {
            // A wrapper without inner rules stands for its single model, so callers always get at
            // least one rule.
            return InnerTaggingRules == null ? new List<TaggingRule>() { Model } : InnerTaggingRules.Select(x => x.Model);
        }

        /// <summary>
        /// Метод для добавления правила.
        /// </summary>
        /// <param name="clonedRule">Клонированное правило.</param>
        public void AddRule(TaggingRule clonedRule)
        {
            try
            {
                clonedRule.TaggingDetails.ForEachExt(y => y.SetEventAggregator(_eventAggregator));
                // Throws if this wrapper was built from a single rule, since InnerTaggingRules is
                // then null; the exception is swallowed and the rule is not added.
                InnerTaggingRules.Add(new TaggingRuleWrapper(clonedRule, _eventAggregator));
            }
            catch { }
        }

        /// <summary>
        /// Метод для удаления правила.
        /// </summary>
        /// <param name="rule">Правило.</param>
        public void RemoveRule(TaggingRule rule)
        {
            try
            {
                // Removes every inner wrapper whose model equals the rule, so duplicates go
                // together; does nothing when the list is null.
                InnerTaggingRules.RemoveAll(x => x.Model.Equals(rule));
            }
            catch
            { }
        }

        #endregion
    }
}
