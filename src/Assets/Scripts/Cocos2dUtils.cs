/*
 * Applies a timer operation to a node and all its descendants, depth first and parent before
 * children. Stop removes actions and scheduled selectors; pause and resume suspend and restore
 * them. A null children list is treated as a leaf.
 */
using UnityEngine;
using BBGamelib;

public class Cocos2dUtils
{
    public static void StopTimersForHierarchy(CCNode node)
    {
        node.stopAllActions();
        node.unscheduleAllSelectors();
        if (node.children != null)
        {
            foreach (var child in node.children)
            {
                StopTimersForHierarchy(child);
            }
        }
    }
    
    public static void PauseTimersForHierarchy(CCNode node)
    {
        node.pauseSchedulerAndActions();
        if (node.children != null)
        {
            foreach (var child in node.children)
            {
                PauseTimersForHierarchy(child);
            }
        }
    }
    
    public static void ResumeTimersForHierarchy(CCNode node)
    {
        node.resumeSchedulerAndActions();
        if (node.children != null)
        {
            foreach (var child in node.children)
            {
                ResumeTimersForHierarchy(child);
            }
        }
    }
}
