/*
 * Fills one choice button of an event decision with its localized text and, for resource
 * requirements, the cost next to the player's current amount. The resource row is shown only if
 * the decision has at least one ResourceRequirement.
 */
using TMPro;
using UnityEngine;

public class DecisionOptionUI : MonoBehaviour
{
    public ExposedButton Button;
    public TextMeshProUGUI DescriptionLabel;
    public GameObject ResourceParent;
    public ResourceBox ResourceCost;
    public ResourceBox ResourceCurrent;

    public EventDecision Decision { get; private set; }

    public void Init(World world, EventDecision decision)
    {
        Decision = decision;

        DescriptionLabel.SetLocalizedString(decision.DecisionText.ToString());

        bool hasRequirements = false;

        // Both boxes are re-initialized for each resource requirement, so if there are several,
        // the last one is the one displayed.
        foreach (IRequirement requirement in decision.Requirements)
        {
            if (requirement is ResourceRequirement resourceRequirement)
            {
                hasRequirements = true;

                ResourceID resourceId = resourceRequirement.Resource.ResourceID;
                int current = ResourceSystem.GetAvailableResourceAmount(world, resourceId);

                ResourceCost.InitCustomAmount(world, resourceId, resourceRequirement.Amount);
                ResourceCurrent.InitCustomAmount(world, resourceId, current);

                // This checks all of the decision's requirements, not just this resource. The cost
                // box gets true whenever any of them is unmet.
                bool requirementsMet = Decision.AreRequirementsFullfilled(world);
                ResourceCost.UpdateCustomAmount(!requirementsMet);
                ResourceCurrent.UpdateCustomAmount(false);
            }
        }
        
        ResourceParent.SetActive(hasRequirements);
    }
}
