/// <summary>
/// Takes one value and returns another; the shown code places no rule on the result type or on null
/// input.
/// </summary>
internal delegate object ObjectTransform(object value);

internal delegate object ObjectProvider();

internal delegate void ActionCallback();

internal delegate void ObjectPairAction(object first, object second);

internal delegate object StringResolver(string key);

internal delegate void TripleObjectAction(object first, object second, object third);

internal delegate object ObjectConverter(object value);

internal delegate void ObjectPairCallback(object first, object second);
