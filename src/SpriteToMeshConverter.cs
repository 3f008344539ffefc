using UnityEngine;

public class SpriteToMeshConverter : MonoBehaviour
{
    [SerializeField] Material material;

    void Start()
    {
        SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
        Sprite sprite = spriteRenderer.sprite;
        GameObject mesh = new GameObject();
        // Copying parent, position, scale and rotation keeps the mesh where the sprite was drawn.
        mesh.transform.SetParent(transform.parent);
        mesh.transform.position = transform.position;
        mesh.transform.localScale = transform.localScale;
        mesh.transform.rotation = transform.rotation;
        MeshFilter meshFilter = mesh.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = mesh.AddComponent<MeshRenderer>();

        // Create a new mesh and set its vertices, triangles, and UVs
        Mesh newMesh = new Mesh();
        Vector2[] spriteVertices = sprite.vertices;
        ushort[] spriteTriangles = sprite.triangles;
        Vector2[] spriteUVs = sprite.uv;

        // Create vertices from the sprite's 2D vertices
        Vector3[] meshVertices = new Vector3[spriteVertices.Length];
        for (int i = 0; i < spriteVertices.Length; i++)
        {
            // The 2D vertices become 3D points with z = 0, in the sprite's local space.
            meshVertices[i] = spriteVertices[i];
        }

        // Set the vertices, triangles, and UVs to the new mesh
        newMesh.vertices = meshVertices;
        // Mesh.triangles takes int indices while Sprite.triangles gives ushort, so each index is
        // widened.
        newMesh.triangles = System.Array.ConvertAll(spriteTriangles, i => (int)i);
        newMesh.uv = spriteUVs;

        // Recalculate normals and bounds
        newMesh.RecalculateNormals();
        newMesh.RecalculateBounds();

        // Assign the new mesh to the MeshFilter
        meshFilter.mesh = newMesh;

        meshRenderer.material = material;
        // A property block sets texture and tint per renderer, so one shared material serves many
        // sprites.
        var mpb = new MaterialPropertyBlock();
        meshRenderer.GetPropertyBlock(mpb);
        mpb.SetTexture("_BaseMap", sprite.texture);
        mpb.SetColor("_BaseColor",spriteRenderer.color);
        meshRenderer.SetPropertyBlock(mpb);
        // The sprite object removes itself once converted, so only the mesh is left.
        Destroy(gameObject);
    }
}
