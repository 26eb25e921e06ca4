/*
 * Recolours a ship hull for its team when the view component attaches. Each mesh renderer under
 * hullObject has every shared material listed in materialAssignments replaced by a copy with
 * _BaseColor set to the team's colour for the assigned slot. Copies come from a DefaultDict keyed
 * by material, slot and team, with GenerateMaterial as its factory.
 */
namespace Slipways.Boids.Teams {

using System.Linq;
using Meve.Collections;
using UnityEngine;
using Meve.Worlds.Views;

public class VCTeamPaintJob : ViewComponent<BoidShip>
{
    [System.Serializable]
    public struct ColorAssignment
    {
        public Material material;
        public TeamColor color;
    }

    public Transform hullObject;

    public ColorAssignment[] materialAssignments;

    static Material GenerateMaterial((Material material, TeamColor slot, Team team) key)
    {
        var (material, slot, team) = key;
        var mat = new Material(material);
        mat.SetColor(Shader.PropertyToID("_BaseColor"), team.Color(slot));
        return mat;
    }

    DefaultDict<(Material material, TeamColor slot, Team team), Material> s_painted
        = new DefaultDict<(Material material, TeamColor slot, Team team), Material>(GenerateMaterial);

    protected override void OnAttach()
    {        
        RepaintAllRenderers(hullObject, Target.Team);
    }

    void RepaintAllRenderers(Transform inTransform, Team team)
    {
        foreach (var renderer in inTransform.GetComponentsInChildren<MeshRenderer>()) {
            var materials = renderer.sharedMaterials;
            var newMaterials = materials.ToArray();

            for (int i = 0; i < newMaterials.Length; ++i) {
                // Looks up by the original shared material; slots with no assignment keep their
                // material.
                var found = MaterialColor(materials[i]);
                if (found != null) {
                    newMaterials[i] = s_painted[(materials[i], (TeamColor)found, team)];
                }
            }

            renderer.sharedMaterials = newMaterials;
        }
    }

    TeamColor? MaterialColor(Material material)
    {
        var assignment = materialAssignments.FirstOrDefault(a => a.material == material);
        // FirstOrDefault on a struct array yields a default ColorAssignment with a null material
        // when nothing matches, hence the null test.
        if (assignment.material != null) {
            return assignment.color;
        }
        return null;
    }

}
}
