/*
 * Bundles one search condition as four public fields, filled in by the constructor: the
 * criterion's name, its SearchCriteria kind, a value of any type and that value's text form.
 */
using System;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    public class Predicate
    {
        public string CriterionName;
        public SearchCriteria Criterion;
        public object Value;
        public string ValueText;

        public Predicate(string criterionName, SearchCriteria criterion, object value, string valueText)
        {
            CriterionName = criterionName;
            Criterion = criterion;
            Value = value;
            ValueText = valueText;
        }
    }
}
