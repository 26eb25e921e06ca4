/*
 * Defines three named sentiments, neutral, positive and negative. Each carries the UI text color
 * used for quality values of that kind. The private constructor limits the instances to these
 * three fields.
 */
using Meve.Enums;
using Slipways.General.UI;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Qualities {

public class QualitySentiment: RichEnum {

    public static readonly QualitySentiment Neutral =
        new QualitySentiment(nameof(Neutral), UIColors.NeutralValue);
    public static readonly QualitySentiment Positive =
        new QualitySentiment(nameof(Positive), UIColors.PositiveValue);
    public static readonly QualitySentiment Negative =
        new QualitySentiment(nameof(Negative), UIColors.NegativeValue);
        
    public Color TextColor { get; }

    QualitySentiment(string enumName, Color textColor): base(enumName) {
        TextColor = textColor;
    }
}
}
