/*
 * For each content type, reports whether its dimension is included, the percentage known and the
 * dimension's name.
 */
using System.Collections.Generic;

namespace QuateVia.adaptation {
    public interface IDimensionAdaptation {
        Dictionary<ContentType, bool> GetIncludedDimensions();
        float GetPercentageKnown(ContentType type);
        string GetDimensionName(ContentType type);
    }
}
