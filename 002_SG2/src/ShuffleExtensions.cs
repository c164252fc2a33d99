/*
 * In-place Fisher–Yates shuffle of any IList with UnityEngine.Random; Range's exclusive int max
 * lets k reach n. Lists with fewer than two elements stay unchanged.
 */
using System;
using System.Collections.Generic;

public static class ShuffleExtensions
{
    public static void Shuffle<T>(this IList<T> list)  
    {  
        int n = list.Count;  
        while (n > 1) 
        {  
            n--;

            int k = UnityEngine.Random.Range(0, (n + 1));
            T value = list[k];  
            list[k] = list[n];  
            list[n] = value;  
        }  
    }
}
