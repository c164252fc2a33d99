/// <summary>
/// Hands out the items of a private copy of an array one at a time, stepping through successive
/// orderings of it. GetNext returns each element of the current ordering in turn. When the ordering
/// runs out, GenerateNext makes the next one with a single swap, using _indices as per-level
/// counters and _upperIndex as the level being advanced. After every ordering has been used, Reset
/// calls Shuffle on the items, clears the counters and the cycle starts over.
/// </summary>
public class QuickPerm<T>
{
    protected int _stackIndex;
    protected T[] _items;
    protected int _count;
    protected int[] _indices;
    protected int _upperIndex;

    public QuickPerm(T[] items)
    {
        _count = items.Length;
        _items = new T[_count];
        for (int i = 0; i < _count; i++)
        {
            _items[i] = items[i];
        }

        _indices = new int[_count];

        Reset();

        // Starting at _count makes the first GetNext generate an ordering before returning
        // anything.
        _stackIndex = _count;
    }

    public void Reset()
    {
        _items.Shuffle();
        for (int i = 0; i < _count; i++)
        {
            _indices[i] = 0;
        }
        _upperIndex = 0;
    }

    public T GetNext()
    {
        if (_stackIndex < _count)
        {
            return _items[_stackIndex++];
        }

        _stackIndex = 0;

        if (!GenerateNext())
        {
            Reset();
        }

        return GetNext();
    }

    protected bool GenerateNext()
    {
        // The first generation after Reset swaps nothing, so the starting order is handed out once
        // as it is.
        if (_upperIndex == 0)
        {
            // first index remains fixed
            _upperIndex = 1;
            return true;
        }

        while (_upperIndex < _count)
        {
            if (_indices[_upperIndex] < _upperIndex)
            {
                // Odd levels swap with the counter's position and even levels with position 0.
                // With three items ABC this yields BAC, then CAB, then ACB.
                int swapIndex = (_upperIndex % 2) * _indices[_upperIndex];

                T swappedObject = _items[swapIndex];
                _items[swapIndex] = _items[_upperIndex];
                _items[_upperIndex] = swappedObject;
                
                _indices[_upperIndex]++;

                _upperIndex = 1;

                return true;
            }
            else
            {
                _indices[_upperIndex] = 0;
                _upperIndex++;
            }
        }
        // Every level has run through its counter, so all n! orderings have been used; GetNext
        // then calls Reset.
        return false;
    }
}
