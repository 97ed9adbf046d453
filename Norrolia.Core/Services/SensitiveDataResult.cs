/*
 * SensitiveDataResult and SensitiveMatch are read-only carriers for the detector's output.
 * SensitiveDataResult works out at construction whether anything was found, which type dominates
 * and the highest confidence.
 */
using System.Collections.Generic;
using System.Linq;

namespace Norrolia.Core.Services;

public class SensitiveDataResult
{
    private readonly bool _isSensitive;
    private readonly SensitiveDataType _primaryType;
    private readonly DetectionConfidence _highestConfidence;
    private readonly IReadOnlyList<SensitiveMatch> _matches;

    public SensitiveDataResult(List<SensitiveMatch> matches)
    {
        // AsReadOnly wraps the caller's list without copying it, so later changes to that list
        // would show through Matches.
        _matches = matches.AsReadOnly();
        _isSensitive = matches.Count > 0;

        if (_isSensitive)
        {
            // The primary type comes from the highest-confidence match, with ties broken by the
            // longer span. OrderByDescending is stable, so any remaining tie goes to the earliest
            // hit, which comes from the detector that ran first.
            _primaryType = matches.OrderByDescending(m => m.Confidence).ThenByDescending(m => m.Length).First().Type;
            _highestConfidence = matches.OrderByDescending(m => m.Confidence).First().Confidence;
        }
        else
        {
            // An empty list reports None and Low confidence.
            _primaryType = SensitiveDataType.None;
            _highestConfidence = DetectionConfidence.Low;
        }
    }

    public bool IsSensitive => _isSensitive;
    public SensitiveDataType PrimaryType => _primaryType;
    public DetectionConfidence HighestConfidence => _highestConfidence;
    public IReadOnlyList<SensitiveMatch> Matches => _matches;
}

public class SensitiveMatch
{
    private readonly SensitiveDataType _type;
    private readonly DetectionConfidence _confidence;
    private readonly int _startIndex;
    private readonly int _length;
    private readonly string _matchedText;

    public SensitiveMatch(SensitiveDataType type, DetectionConfidence confidence, int startIndex, int length, string matchedText)
    {
        _type = type;
        _confidence = confidence;
        _startIndex = startIndex;
        _length = length;
        _matchedText = matchedText;
    }

    public SensitiveDataType Type => _type;
    public DetectionConfidence Confidence => _confidence;
    public int StartIndex => _startIndex;
    public int Length => _length;
    public string MatchedText => _matchedText;
}
