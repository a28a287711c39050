/*
 * Keeps the icons in step with the occupant's messages. Icons for messages that have gone are
 * destroyed, new ones are created, and each icon is moved to its message's place. A non-building
 * yields no messages, so all its icons go.
 */
using System.Collections.Generic;
using UnityEngine;

// The warning icons of the status section: one StatusIcon per error message the occupant currently has, in its order.
public partial class StatusSection
{
    private unsafe void UpdateErrorIcons(World world, FieldOccupant occupant)
    {
        _statusIcons ??= new Dictionary<ErrorMessage, StatusIcon>();

        current.Clear();
        if (_isBuilding)
        {
            for (int i = 0; i < occupant.Cold->ErrorCount; i++)
            {
                current.Add((ErrorMessage) occupant.Cold->ErrorMessages[i]);
            }
        }

        // The keys are copied because entries are removed inside the loop.
        foreach (var message in new List<ErrorMessage>(_statusIcons.Keys))
        {
            if (!current.Contains(message))
            {
                Destroy(_statusIcons[message].gameObject);
                _statusIcons.Remove(message);
            }
        }

        for (int i = 0; i < current.Count; i++)
        {
            if (!_statusIcons.TryGetValue(current[i], out StatusIcon icon))
            {
                icon = Instantiate(StatusIconPrefab, StatusIconsList);
                icon.Init(current[i]);
                _statusIcons.Add(current[i], icon);
            }

            // Icons follow the message order, so when the first message clears, the rest move up.
            icon.transform.SetSiblingIndex(i);
        }
    }
}
