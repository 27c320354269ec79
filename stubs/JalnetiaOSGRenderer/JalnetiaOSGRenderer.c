/*
 * Stand-in for the native renderer JalnetiaOSGRenderer.dll that Jalnetia.Core drives through
 * Rendering/NativeRenderer.cs and Rendering/HitCollection.cs. It draws nothing. It keeps the graph
 * it is given (ids, kinds, names, managers, parents and children, transforms, geometry, links and
 * settings), the windows (size, fullsize, focus, paint requests, frames) and an input event queue
 * per window, and it computes bounds, intersections and picks from that state. Mono finds it as
 * libJalnetiaOSGRenderer.so beside Jalnetia.Core.dll; the build compiles it with gcc.
 *
 * Beside the EON_NR_* entry points, two calls feed the event queue the way a windowing system
 * would: JalnetiaOSGRenderer_PostMouseEvent and JalnetiaOSGRenderer_PostKeyEvent, addressed by the
 * host window handle the window was created in.
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

/* Error codes, as NativeRenderer.ErrorCodeToException reads them. */
#define E_ARG -2
#define E_GRAPH -100
#define E_ID -101
#define E_NULLGRAPH -102

enum Kind {
  K_ROOT, K_GROUP, K_TRANSFORM, K_LOD, K_SWITCH, K_BILLBOARD, K_AUTOTRANSFORM, K_CAMERA,
  K_DIRLIGHT, K_SPOTLIGHT, K_POINTLIGHT, K_TEXTURE, K_RENDERTEXTURE, K_SHAPE, K_EXTERNAL,
  K_MATERIAL, K_MULTIMATERIAL, K_SHADERMATERIAL, K_PROGRAM, K_SHADER, K_MESH, K_BOX, K_CONE,
  K_CYLINDER, K_PLANE, K_SPHERE, K_HEIGHTFIELD, K_FACESET, K_LINESET, K_NORMALS, K_COORDS,
  K_COLORS, K_TEXT, K_GEOMETRY, K_SCREEN, K_AXISWIDGET, K_SKYBOX, K_VIEWPORT, K_LIGHTMODEL, K_FOG,
  K_DEPTH, K_IMAGERES, K_MESHRES, K_TEXTRES
};

static const char *kind_names[] = {
  "Root", "Group", "Transform", "LevelOfDetail", "Switch", "Billboard", "AutoTransform", "Camera",
  "DirectionalLight", "SpotLight", "PointLight", "Texture", "RenderTexture", "Shape",
  "ExternalVisual", "Material", "MultiMaterial", "ShaderMaterial", "Program", "Shader", "Mesh", "Box",
  "Cone", "Cylinder", "InfinitePlane", "Sphere", "HeightField", "IndexedFaceSet", "IndexedLineSet",
  "Normals", "Coordinates", "Colors", "Text", "Geometry", "Screen", "AxisWidget", "Skybox",
  "Viewport", "LightModelState", "FogState", "DepthState", "ImageResource", "MeshResource",
  "TextResource"
};

typedef struct { unsigned *v; int n, cap; } IdList;

typedef struct {
  char *name;
  int type;      /* GLSL type as a GL enum */
  int count;     /* array length, 1 for a single value */
  double *vals;
  int nvals;
} UniformRec;

typedef struct Node {
  unsigned id;
  int kind;
  char *name, *manager;
  IdList children, parents, attrs;
  double m[16];             /* transform, row major, column vectors */
  double center[3], size[3], radius, height;
  unsigned links[8];        /* shape: geometry, material; indexed set: coordinates, colors; ... */
  unsigned textures[8];     /* material texture per set */
  IdList subs;              /* multi-material slots, viewport dependencies */
  int *ints; int nints;     /* index lists: coordinate indices, then color indices */
  int ncoordidx;
  float *floats; int nfloats; /* coordinates, colors or level-of-detail ranges */
  double prm[40]; int nprm; /* settings kept as given, in call order */
  char *text;               /* text resource, shader code, external visual file */
  unsigned char *data; unsigned ndata; /* resource bytes */
  UniformRec *uniforms; int nuniforms;
  char **attrnames; int *attrindex; int nattribs;
  unsigned window;
} Node;

typedef struct {
  int pending, flank, x, y, state;
} MouseSlot;

typedef struct {
  unsigned id;
  intptr_t host;
  unsigned width, height;
  int fullsize, focus, paint;
  unsigned frames;
  double lastTime;
  MouseSlot mouse[7];       /* move, L, M, R click, L, M, R double click */
  int keys[64][2]; int nkeys;
  char *cursor;
} Window;

typedef struct Graph {
  Node **table; int tablecap, count;
  Window *windows; int nwindows;
  char *dumpFile; int dumpDone;
  struct Graph *next;
} Graph;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static Graph *g_graphs;

/* ---------------------------------------------------------------- small helpers */

static char *dup_str(const char *s) {
  char *r;
  if (!s) s = "";
  r = malloc(strlen(s) + 1);
  strcpy(r, s);
  return r;
}

/* UTF-16 (LPWStr) to UTF-8. */
static char *dup_wstr(const uint16_t *w) {
  size_t n = 0, i, o = 0;
  char *r;
  if (!w) return dup_str("");
  while (w[n]) n++;
  r = malloc(n * 3 + 1);
  for (i = 0; i < n; i++) {
    unsigned c = w[i];
    if (c < 0x80) r[o++] = (char)c;
    else if (c < 0x800) { r[o++] = (char)(0xC0 | (c >> 6)); r[o++] = (char)(0x80 | (c & 0x3F)); }
    else { r[o++] = (char)(0xE0 | (c >> 12)); r[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); r[o++] = (char)(0x80 | (c & 0x3F)); }
  }
  r[o] = 0;
  return r;
}

static void ids_add(IdList *l, unsigned id) {
  if (l->n == l->cap) {
    l->cap = l->cap ? l->cap * 2 : 4;
    l->v = realloc(l->v, sizeof(unsigned) * l->cap);
  }
  l->v[l->n++] = id;
}

static int ids_remove(IdList *l, unsigned id) {
  int i;
  for (i = 0; i < l->n; i++)
    if (l->v[i] == id) {
      memmove(l->v + i, l->v + i + 1, sizeof(unsigned) * (l->n - i - 1));
      l->n--;
      return 1;
    }
  return 0;
}

static int ids_has(const IdList *l, unsigned id) {
  int i;
  for (i = 0; i < l->n; i++)
    if (l->v[i] == id) return 1;
  return 0;
}

static void mat_identity(double *m) {
  int i;
  for (i = 0; i < 16; i++) m[i] = (i % 5 == 0) ? 1.0 : 0.0;
}

static void mat_mul(const double *a, const double *b, double *r) {
  double t[16];
  int i, j, k;
  for (i = 0; i < 4; i++)
    for (j = 0; j < 4; j++) {
      t[4 * i + j] = 0;
      for (k = 0; k < 4; k++) t[4 * i + j] += a[4 * i + k] * b[4 * k + j];
    }
  memcpy(r, t, sizeof t);
}

static void mat_point(const double *m, const double *p, double *r) {
  double t[3];
  int i;
  for (i = 0; i < 3; i++) t[i] = m[4 * i] * p[0] + m[4 * i + 1] * p[1] + m[4 * i + 2] * p[2] + m[4 * i + 3];
  memcpy(r, t, sizeof t);
}

/* General 4x4 inverse by cofactors; returns 0 when singular. */
static int mat_inverse(const double *m, double *inv) {
  double r[16], det;
  int i;
  r[0] = m[5]*m[10]*m[15]-m[5]*m[11]*m[14]-m[9]*m[6]*m[15]+m[9]*m[7]*m[14]+m[13]*m[6]*m[11]-m[13]*m[7]*m[10];
  r[4] = -m[4]*m[10]*m[15]+m[4]*m[11]*m[14]+m[8]*m[6]*m[15]-m[8]*m[7]*m[14]-m[12]*m[6]*m[11]+m[12]*m[7]*m[10];
  r[8] = m[4]*m[9]*m[15]-m[4]*m[11]*m[13]-m[8]*m[5]*m[15]+m[8]*m[7]*m[13]+m[12]*m[5]*m[11]-m[12]*m[7]*m[9];
  r[12] = -m[4]*m[9]*m[14]+m[4]*m[10]*m[13]+m[8]*m[5]*m[14]-m[8]*m[6]*m[13]-m[12]*m[5]*m[10]+m[12]*m[6]*m[9];
  r[1] = -m[1]*m[10]*m[15]+m[1]*m[11]*m[14]+m[9]*m[2]*m[15]-m[9]*m[3]*m[14]-m[13]*m[2]*m[11]+m[13]*m[3]*m[10];
  r[5] = m[0]*m[10]*m[15]-m[0]*m[11]*m[14]-m[8]*m[2]*m[15]+m[8]*m[3]*m[14]+m[12]*m[2]*m[11]-m[12]*m[3]*m[10];
  r[9] = -m[0]*m[9]*m[15]+m[0]*m[11]*m[13]+m[8]*m[1]*m[15]-m[8]*m[3]*m[13]-m[12]*m[1]*m[11]+m[12]*m[3]*m[9];
  r[13] = m[0]*m[9]*m[14]-m[0]*m[10]*m[13]-m[8]*m[1]*m[14]+m[8]*m[2]*m[13]+m[12]*m[1]*m[10]-m[12]*m[2]*m[9];
  r[2] = m[1]*m[6]*m[15]-m[1]*m[7]*m[14]-m[5]*m[2]*m[15]+m[5]*m[3]*m[14]+m[13]*m[2]*m[7]-m[13]*m[3]*m[6];
  r[6] = -m[0]*m[6]*m[15]+m[0]*m[7]*m[14]+m[4]*m[2]*m[15]-m[4]*m[3]*m[14]-m[12]*m[2]*m[7]+m[12]*m[3]*m[6];
  r[10] = m[0]*m[5]*m[15]-m[0]*m[7]*m[13]-m[4]*m[1]*m[15]+m[4]*m[3]*m[13]+m[12]*m[1]*m[7]-m[12]*m[3]*m[5];
  r[14] = -m[0]*m[5]*m[14]+m[0]*m[6]*m[13]+m[4]*m[1]*m[14]-m[4]*m[2]*m[13]-m[12]*m[1]*m[6]+m[12]*m[2]*m[5];
  r[3] = -m[1]*m[6]*m[11]+m[1]*m[7]*m[10]+m[5]*m[2]*m[11]-m[5]*m[3]*m[10]-m[9]*m[2]*m[7]+m[9]*m[3]*m[6];
  r[7] = m[0]*m[6]*m[11]-m[0]*m[7]*m[10]-m[4]*m[2]*m[11]+m[4]*m[3]*m[10]+m[8]*m[2]*m[7]-m[8]*m[3]*m[6];
  r[11] = -m[0]*m[5]*m[11]+m[0]*m[7]*m[9]+m[4]*m[1]*m[11]-m[4]*m[3]*m[9]-m[8]*m[1]*m[7]+m[8]*m[3]*m[5];
  r[15] = m[0]*m[5]*m[10]-m[0]*m[6]*m[9]-m[4]*m[1]*m[10]+m[4]*m[2]*m[9]+m[8]*m[1]*m[6]-m[8]*m[2]*m[5];
  det = m[0] * r[0] + m[1] * r[4] + m[2] * r[8] + m[3] * r[12];
  if (det == 0) return 0;
  for (i = 0; i < 16; i++) inv[i] = r[i] / det;
  return 1;
}

static void normalize3(double *v) {
  double l = sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
  if (l > 0) { v[0] /= l; v[1] /= l; v[2] /= l; }
}

/* ---------------------------------------------------------------- graph and nodes */

static Graph *graph_of(intptr_t h) {
  Graph *g;
  for (g = g_graphs; g; g = g->next)
    if ((intptr_t)g == h) return g;
  return NULL;
}

static Node *find(Graph *g, unsigned id) {
  Node *n;
  int i;
  if (!g->tablecap) return NULL;
  for (i = id % g->tablecap; (n = g->table[i]) != NULL; i = (i + 1) % g->tablecap)
    if (n->id == id) return n;
  return NULL;
}

static void table_put(Graph *g, Node *n) {
  int i;
  if ((g->count + 1) * 2 > g->tablecap) {
    Node **old = g->table;
    int oldcap = g->tablecap, j;
    g->tablecap = oldcap ? oldcap * 2 : 64;
    g->table = calloc(g->tablecap, sizeof(Node *));
    g->count = 0;
    for (j = 0; j < oldcap; j++)
      if (old[j]) table_put(g, old[j]);
    free(old);
  }
  for (i = n->id % g->tablecap; g->table[i]; i = (i + 1) % g->tablecap)
    ;
  g->table[i] = n;
  g->count++;
}

static void table_remove(Graph *g, unsigned id) {
  int i, j;
  for (i = id % g->tablecap; g->table[i]; i = (i + 1) % g->tablecap)
    if (g->table[i]->id == id) break;
  if (!g->table[i]) return;
  g->table[i] = NULL;
  g->count--;
  /* Re-place the rest of the probe run so lookups never stop early. */
  for (j = (i + 1) % g->tablecap; g->table[j]; j = (j + 1) % g->tablecap) {
    Node *n = g->table[j];
    g->table[j] = NULL;
    g->count--;
    table_put(g, n);
  }
}

static void free_node(Node *n) {
  int i;
  free(n->name); free(n->manager); free(n->children.v); free(n->parents.v); free(n->attrs.v);
  free(n->subs.v); free(n->ints); free(n->floats); free(n->text); free(n->data);
  for (i = 0; i < n->nuniforms; i++) { free(n->uniforms[i].name); free(n->uniforms[i].vals); }
  free(n->uniforms);
  for (i = 0; i < n->nattribs; i++) free(n->attrnames[i]);
  free(n->attrnames); free(n->attrindex);
  free(n);
}

static Node *new_node(Graph *g, unsigned id, int kind) {
  Node *n = calloc(1, sizeof(Node));
  n->id = id;
  n->kind = kind;
  n->name = dup_str("");
  n->manager = dup_str("");
  mat_identity(n->m);
  table_put(g, n);
  return n;
}

static int create(intptr_t h, unsigned id, int kind) {
  Graph *g = graph_of(h);
  if (!g) return E_NULLGRAPH;
  if (id == 0 || find(g, id)) return E_GRAPH;
  new_node(g, id, kind);
  return 0;
}

/* Removes a node, unlinking it from its parents and children. The kind must be the one it was
 * created as. */
static int destroy(intptr_t h, unsigned id, int kind) {
  Graph *g = graph_of(h);
  Node *n;
  int i;
  if (!g) return E_NULLGRAPH;
  n = find(g, id);
  if (!n || id == 0) return E_ID;
  if (n->kind != kind) return E_GRAPH;
  for (i = 0; i < n->parents.n; i++) {
    Node *p = find(g, n->parents.v[i]);
    if (p) { ids_remove(&p->children, id); ids_remove(&p->attrs, id); }
  }
  for (i = 0; i < n->children.n; i++) {
    Node *c = find(g, n->children.v[i]);
    if (c) ids_remove(&c->parents, id);
  }
  for (i = 0; i < n->attrs.n; i++) {
    Node *c = find(g, n->attrs.v[i]);
    if (c) ids_remove(&c->parents, id);
  }
  table_remove(g, id);
  free_node(n);
  return 0;
}

/* Looks a node up under the lock's caller; *err gets the code when there is none. */
static Node *node_of(intptr_t h, unsigned id, int *err) {
  Graph *g = graph_of(h);
  Node *n;
  if (!g) { *err = E_NULLGRAPH; return NULL; }
  n = find(g, id);
  if (!n) { *err = E_ID; return NULL; }
  *err = 0;
  return n;
}

static void set_prm(Node *n, const double *v, int count) {
  memcpy(n->prm, v, sizeof(double) * count);
  n->nprm = count;
}

static void set_floats(Node *n, const float *v, int count) {
  free(n->floats);
  n->floats = malloc(sizeof(float) * (count ? count : 1));
  if (count) memcpy(n->floats, v, sizeof(float) * count);
  n->nfloats = count;
}

#define LOCK pthread_mutex_lock(&g_lock)
#define UNLOCK pthread_mutex_unlock(&g_lock)

/* Runs the statements with n bound to the node id of graph h, or returns the lookup error. */
#define WITH_NODE(h, id, ...) \
  do { int err_; Node *n; LOCK; n = node_of(h, id, &err_); if (n) { __VA_ARGS__; } UNLOCK; return err_; } while (0)

#define CREATE_DELETE(Name, kind) \
  EXPORT int EON_NR_Create##Name(intptr_t h, unsigned id) { int r; LOCK; r = create(h, id, kind); UNLOCK; return r; } \
  EXPORT int EON_NR_Delete##Name(intptr_t h, unsigned id) { int r; LOCK; r = destroy(h, id, kind); UNLOCK; return r; }

CREATE_DELETE(Group, K_GROUP)
CREATE_DELETE(Transform, K_TRANSFORM)
CREATE_DELETE(LevelOfDetail, K_LOD)
CREATE_DELETE(Switch, K_SWITCH)
CREATE_DELETE(Billboard, K_BILLBOARD)
CREATE_DELETE(AutoTransform, K_AUTOTRANSFORM)
CREATE_DELETE(Camera, K_CAMERA)
CREATE_DELETE(DirectionalLight, K_DIRLIGHT)
CREATE_DELETE(SpotLight, K_SPOTLIGHT)
CREATE_DELETE(PointLight, K_POINTLIGHT)
CREATE_DELETE(Texture, K_TEXTURE)
CREATE_DELETE(RenderTexture, K_RENDERTEXTURE)
CREATE_DELETE(Shape, K_SHAPE)
CREATE_DELETE(ExternalVisual, K_EXTERNAL)
CREATE_DELETE(Material, K_MATERIAL)
CREATE_DELETE(MultiMaterial, K_MULTIMATERIAL)
CREATE_DELETE(ShaderMaterial, K_SHADERMATERIAL)
CREATE_DELETE(Program, K_PROGRAM)
CREATE_DELETE(Shader, K_SHADER)
CREATE_DELETE(Mesh, K_MESH)
CREATE_DELETE(Box, K_BOX)
CREATE_DELETE(Cone, K_CONE)
CREATE_DELETE(Cylinder, K_CYLINDER)
CREATE_DELETE(InfinitePlane, K_PLANE)
CREATE_DELETE(Sphere, K_SPHERE)
CREATE_DELETE(HeightField, K_HEIGHTFIELD)
CREATE_DELETE(IndexedFaceSet, K_FACESET)
CREATE_DELETE(IndexedLineSet, K_LINESET)
CREATE_DELETE(Normals, K_NORMALS)
CREATE_DELETE(Coordinates, K_COORDS)
CREATE_DELETE(Colors, K_COLORS)
CREATE_DELETE(Text, K_TEXT)
CREATE_DELETE(Geometry, K_GEOMETRY)
CREATE_DELETE(Screen, K_SCREEN)
CREATE_DELETE(AxisWidget, K_AXISWIDGET)
CREATE_DELETE(Skybox, K_SKYBOX)
CREATE_DELETE(LightModelState, K_LIGHTMODEL)
CREATE_DELETE(FogState, K_FOG)
CREATE_DELETE(DepthState, K_DEPTH)
CREATE_DELETE(ImageResource, K_IMAGERES)
CREATE_DELETE(MeshResource, K_MESHRES)
CREATE_DELETE(TextResource, K_TEXTRES)

EXPORT int EON_NR_DeleteViewport(intptr_t h, unsigned id) { int r; LOCK; r = destroy(h, id, K_VIEWPORT); UNLOCK; return r; }

EXPORT int EON_NR_CreateViewport(intptr_t h, unsigned window, unsigned id) {
  int r;
  LOCK;
  r = create(h, id, K_VIEWPORT);
  if (!r) find(graph_of(h), id)->window = window;
  UNLOCK;
  return r;
}

/* ---------------------------------------------------------------- life cycle */

EXPORT int EON_NR_EarlyInit(void) { return 0; }
EXPORT int EON_NR_Construct(void) { return 0; }

EXPORT intptr_t EON_NR_Init(void) {
  Graph *g = calloc(1, sizeof(Graph));
  LOCK;
  new_node(g, 0, K_ROOT); /* id 0 stands for the top of the graph that the scene root maps to */
  g->next = g_graphs;
  g_graphs = g;
  UNLOCK;
  return (intptr_t)g;
}

EXPORT int EON_NR_Uninit(intptr_t h) {
  Graph **pp, *g;
  int i;
  LOCK;
  for (pp = &g_graphs; *pp && (intptr_t)*pp != h; pp = &(*pp)->next)
    ;
  g = *pp;
  if (!g) { UNLOCK; return E_NULLGRAPH; }
  *pp = g->next;
  for (i = 0; i < g->tablecap; i++)
    if (g->table[i]) free_node(g->table[i]);
  for (i = 0; i < g->nwindows; i++) free(g->windows[i].cursor);
  free(g->table); free(g->windows); free(g->dumpFile); free(g);
  UNLOCK;
  return 0;
}

EXPORT int EON_NR_WaitBackgroundJobs(intptr_t h) { int r; LOCK; r = graph_of(h) ? 0 : E_NULLGRAPH; UNLOCK; return r; }

/* ---------------------------------------------------------------- structure */

/* Links child under parent as a child (attribute 0) or a state attribute (1), or unlinks it. */
static int link(intptr_t h, unsigned parent, unsigned child, int attribute, int add) {
  int err;
  Node *p, *c;
  IdList *l;
  LOCK;
  p = node_of(h, parent, &err);
  c = p ? node_of(h, child, &err) : NULL;
  if (c) {
    l = attribute ? &p->attrs : &p->children;
    if (add) { ids_add(l, child); ids_add(&c->parents, parent); }
    else if (ids_remove(l, child)) ids_remove(&c->parents, parent);
    else err = E_GRAPH;
  }
  UNLOCK;
  return err;
}

EXPORT int EON_NR_AddChild(intptr_t h, unsigned parent, unsigned child) { return link(h, parent, child, 0, 1); }
EXPORT int EON_NR_RemoveChild(intptr_t h, unsigned parent, unsigned child) { return link(h, parent, child, 0, 0); }
EXPORT int EON_NR_AddStateAttribute(intptr_t h, unsigned node, unsigned attr) { return link(h, node, attr, 1, 1); }
EXPORT int EON_NR_RemoveStateAttribute(intptr_t h, unsigned node, unsigned attr) { return link(h, node, attr, 1, 0); }

EXPORT int EON_NR_SetName(intptr_t h, unsigned id, const char *name) { WITH_NODE(h, id, free(n->name); n->name = dup_str(name)); }
EXPORT int EON_NR_SetManager(intptr_t h, unsigned id, const uint16_t *name) { WITH_NODE(h, id, free(n->manager); n->manager = dup_wstr(name)); }
EXPORT int EON_NR_SetShaderName(intptr_t h, unsigned id, const char *name) { return EON_NR_SetName(h, id, name); }
EXPORT int EON_NR_SetShaderMaterialName(intptr_t h, unsigned id, const char *name) { return EON_NR_SetName(h, id, name); }

/* ---------------------------------------------------------------- node settings */

EXPORT int EON_NR_SetTransformProperties(intptr_t h, unsigned id, const double *m) { WITH_NODE(h, id, memcpy(n->m, m, sizeof n->m)); }

EXPORT int EON_NR_SetTransformfProperties(intptr_t h, unsigned id, const float *m) {
  WITH_NODE(h, id, { int i; for (i = 0; i < 16; i++) n->m[i] = m[i]; });
}

EXPORT int EON_NR_SetSwitchProperties(intptr_t h, unsigned id, unsigned value) { WITH_NODE(h, id, n->links[0] = value); }
EXPORT int EON_NR_SetLevelOfDetailProperties(intptr_t h, unsigned id, const float *ranges, unsigned count) { WITH_NODE(h, id, set_floats(n, ranges, (int)count)); }

EXPORT int EON_NR_SetShapeProperties(intptr_t h, unsigned id, unsigned material, unsigned geometry) { WITH_NODE(h, id, n->links[0] = geometry; n->links[1] = material); }
EXPORT int EON_NR_SetShapeGeometry(intptr_t h, unsigned id, unsigned geometry) { WITH_NODE(h, id, n->links[0] = geometry); }
EXPORT int EON_NR_SetShapeMaterial(intptr_t h, unsigned id, unsigned material) { WITH_NODE(h, id, n->links[1] = material); }
EXPORT int EON_NR_SetIndexedSetCoordinates(intptr_t h, unsigned id, unsigned coords) { WITH_NODE(h, id, n->links[0] = coords); }
EXPORT int EON_NR_SetIndexedSetColors(intptr_t h, unsigned id, unsigned colors) { WITH_NODE(h, id, n->links[1] = colors); }
EXPORT int EON_NR_SetMeshResource(intptr_t h, unsigned id, unsigned res) { WITH_NODE(h, id, n->links[0] = res); }
EXPORT int EON_NR_SetTextureResource(intptr_t h, unsigned id, unsigned res) { WITH_NODE(h, id, n->links[0] = res); }
EXPORT int EON_NR_SetShaderSourceResource(intptr_t h, unsigned id, unsigned res) { WITH_NODE(h, id, n->links[0] = res); }
EXPORT int EON_NR_SetShaderMaterialVertexShader(intptr_t h, unsigned id, unsigned shader) { WITH_NODE(h, id, n->links[0] = shader); }
EXPORT int EON_NR_SetShaderMaterialFragmentShader(intptr_t h, unsigned id, unsigned shader) { WITH_NODE(h, id, n->links[1] = shader); }
EXPORT int EON_NR_SetBackgroundImageMaterial(intptr_t h, unsigned id, unsigned material) { WITH_NODE(h, id, n->links[4] = material); }
/* Widget materials per state: 0 normal, 1 disabled, 2 mouseover, 3 mousedown. */
EXPORT int EON_NR_SetGeometryMaterial(intptr_t h, unsigned id, unsigned material, unsigned state) {
  WITH_NODE(h, id, if (state < 4) n->links[state] = material; else err_ = E_ARG);
}

EXPORT int EON_NR_SetMaterialTexture(intptr_t h, unsigned id, unsigned set, unsigned texture) {
  WITH_NODE(h, id, if (set < 8) n->textures[set] = texture; else err_ = E_ARG);
}

static void set_ids(IdList *l, int count, const unsigned *ids) {
  int i;
  l->n = 0;
  for (i = 0; i < count; i++) ids_add(l, ids[i]);
}

EXPORT int EON_NR_SetMultiMaterialProperties(intptr_t h, unsigned id, int count, const unsigned *ids) { WITH_NODE(h, id, set_ids(&n->subs, count, ids)); }

static void put_ints(Node *n, int count, const int *v, int asCoords) {
  /* ints holds the coordinate indices followed by the color indices. */
  int keep = asCoords ? n->nints - n->ncoordidx : n->ncoordidx;
  int *r = malloc(sizeof(int) * (keep + count + 1));
  if (asCoords) {
    memcpy(r, v, sizeof(int) * count);
    memcpy(r + count, n->ints + n->ncoordidx, sizeof(int) * keep);
    n->ncoordidx = count;
  } else {
    memcpy(r, n->ints, sizeof(int) * keep);
    memcpy(r + keep, v, sizeof(int) * count);
  }
  free(n->ints);
  n->ints = r;
  n->nints = keep + count;
}

EXPORT int EON_NR_SetIndexedSetCoordinateIndices(intptr_t h, unsigned id, int count, const int *v) { WITH_NODE(h, id, put_ints(n, count, v, 1)); }
EXPORT int EON_NR_SetIndexedSetColorIndices(intptr_t h, unsigned id, int count, const int *v) { WITH_NODE(h, id, put_ints(n, count, v, 0)); }
EXPORT int EON_NR_SetCoordinatesProperties(intptr_t h, unsigned id, int count, const float *v) { WITH_NODE(h, id, set_floats(n, v, count * 3)); }
EXPORT int EON_NR_SetColorsProperties(intptr_t h, unsigned id, int count, const float *v) { WITH_NODE(h, id, set_floats(n, v, count * 4)); }

EXPORT int EON_NR_SetBoxProperties(intptr_t h, unsigned id, const float *center, const float *size) {
  WITH_NODE(h, id, { int i; for (i = 0; i < 3; i++) { n->center[i] = center[i]; n->size[i] = size[i]; } });
}

EXPORT int EON_NR_SetConeProperties(intptr_t h, unsigned id, const float *center, float radius, float height) {
  WITH_NODE(h, id, { int i; for (i = 0; i < 3; i++) n->center[i] = center[i]; n->radius = radius; n->height = height; });
}

EXPORT int EON_NR_SetCylinderProperties(intptr_t h, unsigned id, const float *center, float radius, float height) {
  return EON_NR_SetConeProperties(h, id, center, radius, height);
}

EXPORT int EON_NR_SetSphereProperties(intptr_t h, unsigned id, float radius) { WITH_NODE(h, id, n->radius = radius); }

EXPORT int EON_NR_SetSkyboxProperties(intptr_t h, unsigned id, const double *size) { WITH_NODE(h, id, memcpy(n->size, size, sizeof n->size)); }

EXPORT int EON_NR_SetCameraProperties(intptr_t h, unsigned id, int projection, int binding, int spec, float fov, int autoNearFar,
                                      float nearc, float farc, int uniform, float l, float r, float b, float t, double eyeSep, double focus) {
  double v[15] = { projection, binding, spec, fov, autoNearFar, nearc, farc, uniform, l, r, b, t, eyeSep, focus, 0 };
  WITH_NODE(h, id, set_prm(n, v, 14));
}

EXPORT int EON_NR_SetAutoTransformProperties(intptr_t h, unsigned id, double tolerance, int mode, int scaleToScreen) {
  double v[3] = { tolerance, mode, scaleToScreen };
  WITH_NODE(h, id, set_prm(n, v, 3));
}

static void put_colors(double *v, const float *c, int count) {
  int i;
  for (i = 0; i < count; i++) v[i] = c ? c[i] : 0;
}

EXPORT int EON_NR_SetLightProperties(intptr_t h, unsigned id, const float *ambient, const float *diffuse, const float *specular) {
  WITH_NODE(h, id, { put_colors(n->prm, ambient, 3); put_colors(n->prm + 3, diffuse, 3); put_colors(n->prm + 6, specular, 3); if (n->nprm < 9) n->nprm = 9; });
}

EXPORT int EON_NR_SetSpotLightProperties(intptr_t h, unsigned id, float exponent, float cutOff, float constant, float linear, float quadratic) {
  WITH_NODE(h, id, { double v[5] = { exponent, cutOff, constant, linear, quadratic }; memcpy(n->prm + 9, v, sizeof v); n->nprm = 14; });
}

EXPORT int EON_NR_SetMaterialProperties(intptr_t h, unsigned id, const float *ambient, const float *diffuse, const float *specular,
                                        const float *emissive, float shininess, float opacity, int cull, int bin, int poly) {
  WITH_NODE(h, id, {
    put_colors(n->prm, ambient, 3); put_colors(n->prm + 3, diffuse, 3); put_colors(n->prm + 6, specular, 3);
    put_colors(n->prm + 9, emissive, 3);
    n->prm[12] = shininess; n->prm[13] = opacity; n->prm[14] = cull; n->prm[15] = bin; n->prm[16] = poly; n->nprm = 17;
  });
}

EXPORT int EON_NR_SetShaderMaterialProperties(intptr_t h, unsigned id, int cull, int bin, int poly) {
  double v[3] = { cull, bin, poly };
  WITH_NODE(h, id, set_prm(n, v, 3));
}

EXPORT int EON_NR_SetTextureProperties(intptr_t h, unsigned id, unsigned wu, unsigned wv, unsigned ww, unsigned minf, unsigned magf,
                                       float aniso, const float *border, const double *matrix) {
  WITH_NODE(h, id, {
    double v[10] = { wu, wv, ww, minf, magf, aniso, border[0], border[1], border[2], border[3] };
    if (wu > 3 || wv > 3 || ww > 3 || minf > 5 || magf > 1) err_ = E_ARG;
    else { memcpy(n->prm + 10, v, sizeof v); if (n->nprm < 20) n->nprm = 20; memcpy(n->m, matrix, sizeof n->m); }
  });
}

EXPORT int EON_NR_SetRenderTextureProperties(intptr_t h, unsigned id, int width, int height, int depth, int type, int format,
                                             int mips, int stereo, int toImage) {
  double v[8] = { width, height, depth, type, format, mips, stereo, toImage };
  WITH_NODE(h, id, { memcpy(n->prm, v, sizeof v); if (n->nprm < 8) n->nprm = 8; });
}

EXPORT int EON_NR_SetViewportProperties(intptr_t h, unsigned id, float l, float b, float r, float t, unsigned root, unsigned camera,
                                        const float *bg, int clearColor, int clearDepth, int bgImage) {
  WITH_NODE(h, id, {
    double v[10] = { l, b, r, t, bg[0], bg[1], bg[2], clearColor, clearDepth, bgImage };
    memcpy(n->prm, v, sizeof v); if (n->nprm < 10) n->nprm = 10;
    n->links[0] = root; n->links[1] = camera;
  });
}

EXPORT int EON_NR_SetViewportTargetProperties(intptr_t h, unsigned id, unsigned target, int mip, int stereoView, int cubeSide,
                                              int order, int count, const unsigned *depends) {
  WITH_NODE(h, id, {
    double v[4] = { mip, stereoView, cubeSide, order };
    memcpy(n->prm + 10, v, sizeof v); n->nprm = 14;
    n->links[2] = target; set_ids(&n->subs, count, depends);
  });
}

EXPORT int EON_NR_SetLightModelStateProperties(intptr_t h, unsigned id, const float *ambient) { WITH_NODE(h, id, put_colors(n->prm, ambient, 4); n->nprm = 4); }

EXPORT int EON_NR_SetFogStateProperties(intptr_t h, unsigned id, int mode, const float *color, float start, float end, float density) {
  WITH_NODE(h, id, { n->prm[0] = mode; put_colors(n->prm + 1, color, 3); n->prm[4] = start; n->prm[5] = end; n->prm[6] = density; n->nprm = 7; });
}

EXPORT int EON_NR_SetDepthStateProperties(intptr_t h, unsigned id, int enable, int func, float znear, float zfar, int writeMask) {
  double v[5] = { enable, func, znear, zfar, writeMask };
  WITH_NODE(h, id, if (func < 0 || func > 7) err_ = E_ARG; else set_prm(n, v, 5));
}

/* Overlay widgets keep position x, y, z, size x, y, the enabled and visible flags and whether x
 * and y are in pixels (else fractions of the window), then what is their own. */
EXPORT int EON_NR_SetTextProperties(intptr_t h, unsigned id, const char *font, const char *text, unsigned fontHeight, double px, double py,
                                    double pz, double sx, double sy, double ca, double cr, double cg, double cb, double da, double dr,
                                    double dg, double db, double ma, double mr, double mg, double mb, int enabled, int visible,
                                    int statistics, double fps, int align, int autoHeight, double autoFactor, double minx, double miny,
                                    double maxx, double maxy, int absx, int absy) {
  double v[15] = { px, py, pz, sx, sy, enabled, visible, absx, absy, fontHeight, ca, cr, cg, cb, align };
  WITH_NODE(h, id, { set_prm(n, v, 15); free(n->text); n->text = dup_str(text); });
}

EXPORT int EON_NR_SetGeometryProperties(intptr_t h, unsigned id, double px, double py, double pz, double sx, double sy, double ca,
                                        double cr, double cg, double cb, double da, double dr, double dg, double db, double ma, double mr,
                                        double mg, double mb, double pa, double pr, double pg, double pb, int enabled, int visible,
                                        double minx, double miny, double maxx, double maxy, int absx, int absy) {
  double v[13] = { px, py, pz, sx, sy, enabled, visible, absx, absy, ca, cr, cg, cb };
  WITH_NODE(h, id, set_prm(n, v, 13));
}

EXPORT int EON_NR_SetScreenProperties(intptr_t h, unsigned id, double px, double py, double sx, double sy, int enabled, int visible,
                                      double minx, double miny, double maxx, double maxy, int absx, int absy) {
  double v[9] = { px, py, 0, sx, sy, enabled, visible, absx, absy };
  WITH_NODE(h, id, set_prm(n, v, 9));
}

EXPORT int EON_NR_SetAxisWidgetProperties(intptr_t h, unsigned id, double px, double py, double pz, double sx, double sy, int enabled,
                                          int visible, double rx, double ry, double rz, double rw, int absx, int absy) {
  double v[13] = { px, py, pz, sx, sy, enabled, visible, absx, absy, rx, ry, rz, rw };
  WITH_NODE(h, id, set_prm(n, v, 13));
}

/* Hit when the pixel lies in the widget's rectangle, which must be visible and enabled; fractions
 * are taken of the graph's first window. */
EXPORT int EON_NR_WidgetHitTest(intptr_t h, unsigned id, int x, int y, int leftButton) {
  WITH_NODE(h, id, {
    Graph *g = graph_of(h);
    double w = g->nwindows ? g->windows[0].width : 0, hh = g->nwindows ? g->windows[0].height : 0;
    double fx = n->prm[7] != 0 ? 1 : w, fy = n->prm[8] != 0 ? 1 : hh;
    err_ = n->nprm >= 9 && n->prm[5] != 0 && n->prm[6] != 0 && x >= n->prm[0] * fx && x <= (n->prm[0] + n->prm[3]) * fx &&
           y >= n->prm[1] * fy && y <= (n->prm[1] + n->prm[4]) * fy;
  });
}

/* ---------------------------------------------------------------- resources and shaders */

EXPORT int EON_NR_LoadImageResource(intptr_t h, unsigned id, unsigned size, const unsigned char *data, const char *filename) {
  WITH_NODE(h, id, {
    free(n->data); n->data = malloc(size ? size : 1); if (size) memcpy(n->data, data, size); n->ndata = size;
    free(n->text); n->text = dup_str(filename);
  });
}

EXPORT int EON_NR_LoadMeshResource(intptr_t h, unsigned id, unsigned size, const unsigned char *data) {
  WITH_NODE(h, id, { free(n->data); n->data = malloc(size ? size : 1); if (size) memcpy(n->data, data, size); n->ndata = size; });
}

EXPORT int EON_NR_SetTextResourceData(intptr_t h, unsigned id, const char *text) { WITH_NODE(h, id, free(n->text); n->text = dup_str(text)); }
EXPORT int EON_NR_SetShaderCode(intptr_t h, unsigned id, const char *code) { return EON_NR_SetTextResourceData(h, id, code); }
EXPORT int EON_NR_SetShaderType(intptr_t h, unsigned id, int type) { WITH_NODE(h, id, if (type < 1 || type > 3) err_ = E_ARG; else n->links[1] = type); }
EXPORT int EON_NR_LoadExternalVisual(intptr_t h, unsigned id, const char *file) { return EON_NR_SetTextResourceData(h, id, file); }

/* Sets or replaces a uniform; values are kept as doubles. */
static int put_uniform(intptr_t h, unsigned id, const char *name, int type, int count, const double *vals, int nvals) {
  int err, i;
  Node *n;
  UniformRec *u = NULL;
  LOCK;
  n = node_of(h, id, &err);
  if (n) {
    for (i = 0; i < n->nuniforms; i++)
      if (!strcmp(n->uniforms[i].name, name)) u = &n->uniforms[i];
    if (!u) {
      n->uniforms = realloc(n->uniforms, sizeof(UniformRec) * (n->nuniforms + 1));
      u = &n->uniforms[n->nuniforms++];
      u->name = dup_str(name);
      u->vals = NULL;
    }
    u->type = type;
    u->count = count;
    free(u->vals);
    u->vals = malloc(sizeof(double) * (nvals ? nvals : 1));
    memcpy(u->vals, vals, sizeof(double) * nvals);
    u->nvals = nvals;
  }
  UNLOCK;
  return err;
}

/* GL type enums, the ones GLSLMaterialNode maps back to its uniform types. */
#define GL_FLOAT_ 0x1406
#define GL_INT_ 0x1404
#define GL_BOOL_ 0x8B56
#define GL_VEC2_ 0x8B50
#define GL_IVEC2_ 0x8B53
#define GL_BVEC2_ 0x8B57
#define GL_MAT2_ 0x8B5A
#define GL_SAMPLER1D_ 0x8B5D

static int put_floats(intptr_t h, unsigned id, const char *name, int type, int count, int width, const float *v) {
  double buf[256];
  int i, nv = count * width;
  if (nv > 256) nv = 256;
  for (i = 0; i < nv; i++) buf[i] = v[i];
  return put_uniform(h, id, name, type, count, buf, nv);
}

static int put_ints_u(intptr_t h, unsigned id, const char *name, int type, int count, int width, const int *v) {
  double buf[256];
  int i, nv = count * width;
  if (nv > 256) nv = 256;
  for (i = 0; i < nv; i++) buf[i] = v[i];
  return put_uniform(h, id, name, type, count, buf, nv);
}

EXPORT int EON_NR_SetShaderMaterialUniformFloat(intptr_t h, unsigned id, const char *name, float v) { return put_floats(h, id, name, GL_FLOAT_, 1, 1, &v); }
EXPORT int EON_NR_SetShaderMaterialUniformFloatArray(intptr_t h, unsigned id, const char *name, int c, const float *v) { return put_floats(h, id, name, GL_FLOAT_, c, 1, v); }
EXPORT int EON_NR_SetShaderMaterialUniformVec2(intptr_t h, unsigned id, const char *name, const float *v) { return put_floats(h, id, name, GL_VEC2_, 1, 2, v); }
EXPORT int EON_NR_SetShaderMaterialUniformVec2Array(intptr_t h, unsigned id, const char *name, int c, const float *v) { return put_floats(h, id, name, GL_VEC2_, c, 2, v); }
EXPORT int EON_NR_SetShaderMaterialUniformVec3(intptr_t h, unsigned id, const char *name, const float *v) { return put_floats(h, id, name, GL_VEC2_ + 1, 1, 3, v); }
EXPORT int EON_NR_SetShaderMaterialUniformVec3Array(intptr_t h, unsigned id, const char *name, int c, const float *v) { return put_floats(h, id, name, GL_VEC2_ + 1, c, 3, v); }
EXPORT int EON_NR_SetShaderMaterialUniformVec4(intptr_t h, unsigned id, const char *name, const float *v) { return put_floats(h, id, name, GL_VEC2_ + 2, 1, 4, v); }
EXPORT int EON_NR_SetShaderMaterialUniformVec4Array(intptr_t h, unsigned id, const char *name, int c, const float *v) { return put_floats(h, id, name, GL_VEC2_ + 2, c, 4, v); }
EXPORT int EON_NR_SetShaderMaterialUniformInt(intptr_t h, unsigned id, const char *name, int v) { return put_ints_u(h, id, name, GL_INT_, 1, 1, &v); }
EXPORT int EON_NR_SetShaderMaterialUniformIntArray(intptr_t h, unsigned id, const char *name, int c, const int *v) { return put_ints_u(h, id, name, GL_INT_, c, 1, v); }
EXPORT int EON_NR_SetShaderMaterialUniformInt2(intptr_t h, unsigned id, const char *name, const int *v) { return put_ints_u(h, id, name, GL_IVEC2_, 1, 2, v); }
EXPORT int EON_NR_SetShaderMaterialUniformInt2Array(intptr_t h, unsigned id, const char *name, int c, const int *v) { return put_ints_u(h, id, name, GL_IVEC2_, c, 2, v); }
EXPORT int EON_NR_SetShaderMaterialUniformInt3(intptr_t h, unsigned id, const char *name, const int *v) { return put_ints_u(h, id, name, GL_IVEC2_ + 1, 1, 3, v); }
EXPORT int EON_NR_SetShaderMaterialUniformInt3Array(intptr_t h, unsigned id, const char *name, int c, const int *v) { return put_ints_u(h, id, name, GL_IVEC2_ + 1, c, 3, v); }
EXPORT int EON_NR_SetShaderMaterialUniformInt4(intptr_t h, unsigned id, const char *name, const int *v) { return put_ints_u(h, id, name, GL_IVEC2_ + 2, 1, 4, v); }
EXPORT int EON_NR_SetShaderMaterialUniformInt4Array(intptr_t h, unsigned id, const char *name, int c, const int *v) { return put_ints_u(h, id, name, GL_IVEC2_ + 2, c, 4, v); }
/* bool and bool[] arrive as 4-byte BOOLs. */
EXPORT int EON_NR_SetShaderMaterialUniformBool(intptr_t h, unsigned id, const char *name, int v) { return put_ints_u(h, id, name, GL_BOOL_, 1, 1, &v); }
EXPORT int EON_NR_SetShaderMaterialUniformBoolArray(intptr_t h, unsigned id, const char *name, int c, const int *v) { return put_ints_u(h, id, name, GL_BOOL_, c, 1, v); }
EXPORT int EON_NR_SetShaderMaterialUniformBool2(intptr_t h, unsigned id, const char *name, const int *v) { return put_ints_u(h, id, name, GL_BVEC2_, 1, 2, v); }
EXPORT int EON_NR_SetShaderMaterialUniformBool2Array(intptr_t h, unsigned id, const char *name, int c, const int *v) { return put_ints_u(h, id, name, GL_BVEC2_, c, 2, v); }
EXPORT int EON_NR_SetShaderMaterialUniformBool3(intptr_t h, unsigned id, const char *name, const int *v) { return put_ints_u(h, id, name, GL_BVEC2_ + 1, 1, 3, v); }
EXPORT int EON_NR_SetShaderMaterialUniformBool3Array(intptr_t h, unsigned id, const char *name, int c, const int *v) { return put_ints_u(h, id, name, GL_BVEC2_ + 1, c, 3, v); }
EXPORT int EON_NR_SetShaderMaterialUniformBool4(intptr_t h, unsigned id, const char *name, const int *v) { return put_ints_u(h, id, name, GL_BVEC2_ + 2, 1, 4, v); }
EXPORT int EON_NR_SetShaderMaterialUniformBool4Array(intptr_t h, unsigned id, const char *name, int c, const int *v) { return put_ints_u(h, id, name, GL_BVEC2_ + 2, c, 4, v); }
EXPORT int EON_NR_SetShaderMaterialUniformMatrix2x2(intptr_t h, unsigned id, const char *name, const float *v) { return put_floats(h, id, name, GL_MAT2_, 1, 4, v); }
EXPORT int EON_NR_SetShaderMaterialUniformMatrix3x3(intptr_t h, unsigned id, const char *name, const float *v) { return put_floats(h, id, name, GL_MAT2_ + 1, 1, 9, v); }
EXPORT int EON_NR_SetShaderMaterialUniformMatrix4x4(intptr_t h, unsigned id, const char *name, const float *v) { return put_floats(h, id, name, GL_MAT2_ + 2, 1, 16, v); }

/* A sampler keeps the texture id and the unit it is bound to. */
EXPORT int EON_NR_SetShaderMaterialUniformSampler(intptr_t h, unsigned id, const char *name, unsigned texture, int unit) {
  double v[2] = { texture, unit };
  return put_uniform(h, id, name, GL_SAMPLER1D_ + 1, 1, v, 2);
}

EXPORT int EON_NR_SetShaderMaterialAttribute(intptr_t h, unsigned id, const char *name, int index) {
  WITH_NODE(h, id, {
    int i;
    for (i = 0; i < n->nattribs && strcmp(n->attrnames[i], name); i++)
      ;
    if (i == n->nattribs) {
      n->attrnames = realloc(n->attrnames, sizeof(char *) * (i + 1));
      n->attrindex = realloc(n->attrindex, sizeof(int) * (i + 1));
      n->attrnames[i] = dup_str(name);
      n->nattribs++;
    }
    n->attrindex[i] = index;
  });
}

/* Record layout of Rendering/ProgramVarInfo.cs. */
typedef struct { char *name; int32_t type; int32_t size; } ProgramVarInfo;

/* The active variables of class 1 (uniforms) are the uniforms the program was given. The block
 * and its names are malloc'd: the caller frees them with the COM task allocator, which is free()
 * under Mono. */
EXPORT int EON_NR_GetShaderMaterialVariables(intptr_t h, unsigned id, int varClass, int *size, ProgramVarInfo **out) {
  *size = 0;
  *out = NULL;
  WITH_NODE(h, id, {
    int i, c = varClass == 1 ? n->nuniforms : 0;
    ProgramVarInfo *a = malloc(sizeof(ProgramVarInfo) * (c ? c : 1));
    for (i = 0; i < c; i++) {
      a[i].name = dup_str(n->uniforms[i].name);
      a[i].type = n->uniforms[i].type;
      a[i].size = n->uniforms[i].count;
    }
    *size = c;
    *out = a;
  });
}

/* The link log says which shaders the program holds and how long their sources are. */
EXPORT int EON_NR_GetShaderMaterialInfoLog(intptr_t h, unsigned id, char **log) {
  *log = NULL;
  WITH_NODE(h, id, {
    char buf[1024];
    int i, len = snprintf(buf, sizeof buf, "program %u \"%s\":", id, n->name);
    for (i = 0; i < 2; i++) {
      Node *s = n->links[i] ? find(graph_of(h), n->links[i]) : NULL;
      const char *src = NULL;
      if (s && s->text) src = s->text;
      else if (s && s->links[0]) { Node *r = find(graph_of(h), s->links[0]); src = r ? r->text : NULL; }
      if (s) len += snprintf(buf + len, sizeof buf - len, " %s shader %u \"%s\" %d chars;", i ? "fragment" : "vertex", s->id, s->name,
                             src ? (int)strlen(src) : 0);
      else len += snprintf(buf + len, sizeof buf - len, " no %s shader;", i ? "fragment" : "vertex");
      if (len >= (int)sizeof buf) len = sizeof buf - 1;
    }
    *log = dup_str(buf);
  });
}

static int bytes_per_pixel(int format) {
  switch (format) {
  case 1: return 3;
  case 2: return 4;
  case 1024: return 6;
  case 1025: return 8;
  case 1026: return 12;
  case 1027: return 16;
  }
  return 0;
}

/* Nothing is drawn, so a render texture that renders to an image reads back cleared pixels of
 * its size and format; one that does not has no image. */
EXPORT int EON_NR_ReadRenderTexture(intptr_t h, unsigned id, int *w, int *hh, int *d, int *type, int *format, int *packing, int *bits,
                                    int *rawSize, void **raw) {
  *w = *hh = *d = *type = *format = *packing = *bits = *rawSize = 0;
  *raw = NULL;
  WITH_NODE(h, id, {
    int bpp = n->nprm >= 8 ? bytes_per_pixel((int)n->prm[4]) : 0;
    if (n->kind != K_RENDERTEXTURE) err_ = E_ARG;
    else if (n->prm[7] != 0 && bpp && n->prm[0] > 0 && n->prm[1] > 0) {
      *w = (int)n->prm[0]; *hh = (int)n->prm[1]; *d = (int)n->prm[2]; *type = (int)n->prm[3]; *format = (int)n->prm[4];
      *packing = 1; *bits = bpp * 8; *rawSize = *w * *hh * bpp;
      *raw = calloc(1, *rawSize);
    }
  });
}

/* Images are kept as the file bytes; nothing decodes them, so there are no pixels to read. */
EXPORT int EON_NR_ReadImageResource(intptr_t h, unsigned id, int *w, int *hh, int *d, int *type, int *format, int *packing, int *bits,
                                    int *rawSize, void **raw) {
  *w = *hh = *d = *type = *format = *packing = *bits = *rawSize = 0;
  *raw = NULL;
  WITH_NODE(h, id, if (n->kind != K_IMAGERES) err_ = E_ARG);
}

EXPORT int EON_NR_GetGLCapabilities(intptr_t h, unsigned window, float *caps) {
  /* There is no GL context: the versions stay 0. */
  int r;
  LOCK;
  r = graph_of(h) ? 0 : E_NULLGRAPH;
  UNLOCK;
  return r;
}

EXPORT int EON_NR_IsGLExtensionSupported(intptr_t h, unsigned window, const char *ext, int *result) {
  *result = 0;
  return EON_NR_GetGLCapabilities(h, window, NULL);
}

/* ---------------------------------------------------------------- bounds */

typedef struct { double min[3], max[3]; } Box;

static void box_empty(Box *b) {
  int i;
  for (i = 0; i < 3; i++) { b->min[i] = 1e300; b->max[i] = -1e300; }
}

static void box_add(Box *b, const double *p) {
  int i;
  for (i = 0; i < 3; i++) {
    if (p[i] < b->min[i]) b->min[i] = p[i];
    if (p[i] > b->max[i]) b->max[i] = p[i];
  }
}

static int box_valid(const Box *b) { return b->min[0] <= b->max[0]; }

static void box_add_box(Box *b, const Box *local, const double *m) {
  int c;
  if (!box_valid(local)) return;
  for (c = 0; c < 8; c++) {
    double p[3] = { (c & 1) ? local->max[0] : local->min[0], (c & 2) ? local->max[1] : local->min[1], (c & 4) ? local->max[2] : local->min[2] };
    mat_point(m, p, p);
    box_add(b, p);
  }
}

/* Points of a coordinates node that an indexed set uses (all of them when it has no indices). */
static void coords_box(Graph *g, Node *set, Box *b) {
  Node *c = set->links[0] ? find(g, set->links[0]) : NULL;
  int i, np;
  if (!c) return;
  np = c->nfloats / 3;
  if (!set->ncoordidx) {
    for (i = 0; i < np; i++) { double p[3] = { c->floats[3 * i], c->floats[3 * i + 1], c->floats[3 * i + 2] }; box_add(b, p); }
    return;
  }
  for (i = 0; i < set->ncoordidx; i++) {
    int k = set->ints[i];
    if (k >= 0 && k < np) { double p[3] = { c->floats[3 * k], c->floats[3 * k + 1], c->floats[3 * k + 2] }; box_add(b, p); }
  }
}

/* Local box of a geometry; cones and cylinders stand along the Y axis. Meshes, planes, height
 * fields and skyboxes add no bounds. */
static void geometry_box(Graph *g, Node *n, Box *b) {
  int i;
  box_empty(b);
  switch (n->kind) {
  case K_BOX:
    for (i = 0; i < 3; i++) { b->min[i] = n->center[i] - fabs(n->size[i]) / 2; b->max[i] = n->center[i] + fabs(n->size[i]) / 2; }
    break;
  case K_SPHERE:
    for (i = 0; i < 3; i++) { b->min[i] = -n->radius; b->max[i] = n->radius; }
    break;
  case K_CONE:
  case K_CYLINDER:
    for (i = 0; i < 3; i++) {
      double e = i == 1 ? n->height / 2 : n->radius;
      b->min[i] = n->center[i] - e; b->max[i] = n->center[i] + e;
    }
    break;
  case K_FACESET:
  case K_LINESET:
    coords_box(g, n, b);
    break;
  }
}

static int is_excluded(const char *manager, const char *list) {
  size_t len = strlen(manager);
  const char *p = list;
  if (!list || !len) return 0;
  while (*p) {
    const char *e = strchr(p, ';');
    size_t l = e ? (size_t)(e - p) : strlen(p);
    if (l == len && !strncmp(p, manager, l)) return 1;
    if (!e) break;
    p = e + 1;
  }
  return 0;
}

/* The children that are traversed: all of them, or the chosen one of a switch. */
static int child_active(Node *n, int i) { return n->kind != K_SWITCH || (unsigned)i == n->links[0]; }

/* Box of a node and what lies under it, in the frame m maps the node's parent frame to. */
static void hierarchy_box(Graph *g, Node *n, const double *parent, const char *exclude, Box *b, int depth) {
  double m[16];
  int i;
  if (depth > 256 || is_excluded(n->manager, exclude)) return;
  if (n->kind == K_TRANSFORM) mat_mul(parent, n->m, m);
  else memcpy(m, parent, sizeof m);
  if (n->kind == K_SHAPE && n->links[0]) {
    Node *geo = find(g, n->links[0]);
    if (geo) { Box local; geometry_box(g, geo, &local); box_add_box(b, &local, m); }
  } else if (n->kind >= K_BOX && n->kind <= K_LINESET) {
    Box local;
    geometry_box(g, n, &local);
    box_add_box(b, &local, m);
  }
  for (i = 0; i < n->children.n; i++) {
    Node *c = find(g, n->children.v[i]);
    if (c && child_active(n, i)) hierarchy_box(g, c, m, exclude, b, depth + 1);
  }
}

static int hierarchy_query(intptr_t h, unsigned id, const double *matrix, const char *exclude, double *out) {
  double m[16];
  Box b;
  box_empty(&b);
  if (matrix) memcpy(m, matrix, sizeof m);
  else mat_identity(m);
  WITH_NODE(h, id, { hierarchy_box(graph_of(h), n, m, exclude, &b, 0); memcpy(out, b.min, sizeof b.min); memcpy(out + 3, b.max, sizeof b.max); });
}

EXPORT int EON_NR_ComputeHierarchyBoundingBox(intptr_t h, unsigned id, double *bbox) { return hierarchy_query(h, id, NULL, NULL, bbox); }
EXPORT int EON_NR_ComputeHierarchyBoundingBox2(intptr_t h, unsigned id, const double *matrix, double *bbox) { return hierarchy_query(h, id, matrix, NULL, bbox); }

EXPORT int EON_NR_ComputeHierarchyBoundingBox3(intptr_t h, unsigned id, double *bbox, const uint16_t *exclude) {
  char *list = dup_wstr(exclude);
  int r = hierarchy_query(h, id, NULL, list, bbox);
  free(list);
  return r;
}

/* A shape answers for its geometry. */
static Node *geometry_of(Graph *g, Node *n) { return n->kind == K_SHAPE ? (n->links[0] ? find(g, n->links[0]) : NULL) : n; }

EXPORT int EON_NR_GetGeometryBoundingBox(intptr_t h, unsigned id, double *bbox) {
  WITH_NODE(h, id, {
    Node *geo = geometry_of(graph_of(h), n);
    Box b;
    if (!geo || geo->kind < K_MESH || geo->kind > K_LINESET) err_ = E_ARG;
    else { geometry_box(graph_of(h), geo, &b); memcpy(bbox, b.min, sizeof b.min); memcpy(bbox + 3, b.max, sizeof b.max); }
  });
}

static void sphere_of_box(const Box *b, double *center, double *radius) {
  int i;
  double d = 0;
  if (!box_valid(b)) { center[0] = center[1] = center[2] = 0; *radius = -1; return; }
  for (i = 0; i < 3; i++) { center[i] = (b->min[i] + b->max[i]) / 2; d += (b->max[i] - b->min[i]) * (b->max[i] - b->min[i]); }
  *radius = sqrt(d) / 2;
}

EXPORT int EON_NR_GetGeometryBoundingSphere(intptr_t h, unsigned id, double *center, double *radius) {
  WITH_NODE(h, id, {
    Node *geo = geometry_of(graph_of(h), n);
    Box b;
    if (!geo || geo->kind < K_MESH || geo->kind > K_LINESET) err_ = E_ARG;
    else if (geo->kind == K_SPHERE) { center[0] = center[1] = center[2] = 0; *radius = geo->radius; }
    else { geometry_box(graph_of(h), geo, &b); sphere_of_box(&b, center, radius); }
  });
}

EXPORT int EON_NR_GetNodeBoundingSphere(intptr_t h, unsigned id, double *center, double *radius) {
  double bb[6];
  int r = hierarchy_query(h, id, NULL, NULL, bb);
  if (!r) {
    Box b;
    memcpy(b.min, bb, sizeof b.min);
    memcpy(b.max, bb + 3, sizeof b.max);
    sphere_of_box(&b, center, radius);
  }
  return r;
}

/* ---------------------------------------------------------------- intersections */

typedef struct {
  int32_t pathLength;
  int32_t *path;
  int32_t meshGroup, meshGroupMaterial;
  double point[3], normal[3], pointWorld[3], normalWorld[3];
} LineHit; /* EON_NR_LineHit, as Rendering/HitCollection.cs reads it */

typedef struct {
  int32_t pathLength;
  int32_t *path;
  int32_t meshGroup, meshGroupMaterial;
} PolytopeHit;

typedef struct {
  int type; /* 1 line, 2 polytope */
  int n, cap;
  LineHit *hits;
  double *t; /* distance along the segment, for ordering */
} HitColl;

typedef struct {
  Graph *g;
  double start[3], end[3];   /* world segment */
  HitColl *hc;
  unsigned path[256];
  int depth;
} Walk;

static void add_hit(Walk *w, double t, const double *lp, const double *ln, const double *m) {
  HitColl *hc = w->hc;
  LineHit *hit;
  double inv[16], nw[3];
  int i;
  if (hc->n == hc->cap) {
    hc->cap = hc->cap ? hc->cap * 2 : 8;
    hc->hits = realloc(hc->hits, sizeof(LineHit) * hc->cap);
    hc->t = realloc(hc->t, sizeof(double) * hc->cap);
  }
  hit = &hc->hits[hc->n];
  hc->t[hc->n++] = t;
  memset(hit, 0, sizeof *hit);
  hit->pathLength = w->depth;
  hit->path = malloc(sizeof(int32_t) * (w->depth ? w->depth : 1));
  for (i = 0; i < w->depth; i++) hit->path[i] = (int32_t)w->path[i];
  memcpy(hit->point, lp, sizeof hit->point);
  memcpy(hit->normal, ln, sizeof hit->normal);
  mat_point(m, lp, hit->pointWorld);
  /* Normals go through the inverse transpose of the upper 3x3. */
  if (mat_inverse(m, inv)) {
    for (i = 0; i < 3; i++) nw[i] = inv[i] * ln[0] + inv[4 + i] * ln[1] + inv[8 + i] * ln[2];
    normalize3(nw);
  } else memcpy(nw, ln, sizeof nw);
  memcpy(hit->normalWorld, nw, sizeof nw);
}

/* Segment o + t d, t in [0, 1], against an axis aligned box: entry and exit hits. */
static void hit_box(Walk *w, const Box *b, const double *o, const double *d, const double *m) {
  double t0 = 0, t1 = 1, n0[3] = { 0 }, n1[3] = { 0 };
  int i, a0 = -1, a1 = -1;
  for (i = 0; i < 3; i++) {
    if (fabs(d[i]) < 1e-15) {
      if (o[i] < b->min[i] || o[i] > b->max[i]) return;
    } else {
      double ta = (b->min[i] - o[i]) / d[i], tb = (b->max[i] - o[i]) / d[i];
      int sa = -1;
      if (ta > tb) { double s = ta; ta = tb; tb = s; sa = 1; }
      if (ta > t0) { t0 = ta; a0 = i; n0[0] = n0[1] = n0[2] = 0; n0[i] = sa; }
      if (tb < t1) { t1 = tb; a1 = i; n1[0] = n1[1] = n1[2] = 0; n1[i] = -sa; }
      if (t0 > t1) return;
    }
  }
  if (a0 >= 0) { double p[3] = { o[0] + t0 * d[0], o[1] + t0 * d[1], o[2] + t0 * d[2] }; add_hit(w, t0, p, n0, m); }
  if (a1 >= 0) { double p[3] = { o[0] + t1 * d[0], o[1] + t1 * d[1], o[2] + t1 * d[2] }; add_hit(w, t1, p, n1, m); }
}

static void hit_sphere(Walk *w, double r, const double *o, const double *d, const double *m) {
  double a = d[0] * d[0] + d[1] * d[1] + d[2] * d[2], b = 2 * (o[0] * d[0] + o[1] * d[1] + o[2] * d[2]);
  double c = o[0] * o[0] + o[1] * o[1] + o[2] * o[2] - r * r, disc = b * b - 4 * a * c;
  int k;
  if (a == 0 || disc < 0) return;
  for (k = -1; k <= 1; k += 2) {
    double t = (-b + k * sqrt(disc)) / (2 * a);
    if (t >= 0 && t <= 1) {
      double p[3] = { o[0] + t * d[0], o[1] + t * d[1], o[2] + t * d[2] }, nrm[3];
      memcpy(nrm, p, sizeof nrm);
      normalize3(nrm);
      add_hit(w, t, p, nrm, m);
    }
    if (disc == 0) break;
  }
}

static void hit_triangle(Walk *w, const float *A, const float *B, const float *C, const double *o, const double *d, const double *m) {
  double e1[3], e2[3], p[3], q[3], s[3], det, u, v, t, nrm[3];
  int i;
  for (i = 0; i < 3; i++) { e1[i] = B[i] - A[i]; e2[i] = C[i] - A[i]; s[i] = o[i] - A[i]; }
  p[0] = d[1] * e2[2] - d[2] * e2[1]; p[1] = d[2] * e2[0] - d[0] * e2[2]; p[2] = d[0] * e2[1] - d[1] * e2[0];
  det = e1[0] * p[0] + e1[1] * p[1] + e1[2] * p[2];
  if (fabs(det) < 1e-15) return;
  u = (s[0] * p[0] + s[1] * p[1] + s[2] * p[2]) / det;
  if (u < 0 || u > 1) return;
  q[0] = s[1] * e1[2] - s[2] * e1[1]; q[1] = s[2] * e1[0] - s[0] * e1[2]; q[2] = s[0] * e1[1] - s[1] * e1[0];
  v = (d[0] * q[0] + d[1] * q[1] + d[2] * q[2]) / det;
  if (v < 0 || u + v > 1) return;
  t = (e2[0] * q[0] + e2[1] * q[1] + e2[2] * q[2]) / det;
  if (t < 0 || t > 1) return;
  nrm[0] = e1[1] * e2[2] - e1[2] * e2[1]; nrm[1] = e1[2] * e2[0] - e1[0] * e2[2]; nrm[2] = e1[0] * e2[1] - e1[1] * e2[0];
  normalize3(nrm);
  { double pt[3] = { o[0] + t * d[0], o[1] + t * d[1], o[2] + t * d[2] }; add_hit(w, t, pt, nrm, m); }
}

/* Faces are runs of coordinate indices ended by -1, split into triangle fans. */
static void hit_faceset(Walk *w, Node *set, const double *o, const double *d, const double *m) {
  Node *c = set->links[0] ? find(w->g, set->links[0]) : NULL;
  int i, first = 0, np;
  if (!c) return;
  np = c->nfloats / 3;
  for (i = 0; i <= set->ncoordidx; i++) {
    if (i == set->ncoordidx || set->ints[i] < 0) {
      int k;
      for (k = first + 1; k + 1 < i; k++) {
        int a = set->ints[first], b = set->ints[k], cc = set->ints[k + 1];
        if (a < np && b < np && cc < np) hit_triangle(w, c->floats + 3 * a, c->floats + 3 * b, c->floats + 3 * cc, o, d, m);
      }
      first = i + 1;
    }
  }
}

static void walk(Walk *w, Node *n, const double *parent) {
  double m[16];
  int i, pushed = 0;
  if (w->depth >= 255) return;
  if (n->kind != K_ROOT) { w->path[w->depth++] = n->id; pushed = 1; }
  if (n->kind == K_TRANSFORM) mat_mul(parent, n->m, m);
  else memcpy(m, parent, sizeof m);
  if (n->kind == K_SHAPE && n->links[0]) {
    Node *geo = find(w->g, n->links[0]);
    double inv[16], o[3], e[3], d[3];
    if (geo && mat_inverse(m, inv)) {
      mat_point(inv, w->start, o);
      mat_point(inv, w->end, e);
      for (i = 0; i < 3; i++) d[i] = e[i] - o[i];
      if (geo->kind == K_SPHERE) hit_sphere(w, geo->radius, o, d, m);
      else if (geo->kind == K_FACESET) hit_faceset(w, geo, o, d, m);
      else if (geo->kind == K_BOX || geo->kind == K_CONE || geo->kind == K_CYLINDER) {
        Box b;
        geometry_box(w->g, geo, &b);
        hit_box(w, &b, o, d, m);
      }
    }
  }
  for (i = 0; i < n->children.n; i++) {
    Node *c = find(w->g, n->children.v[i]);
    if (c && child_active(n, i)) walk(w, c, m);
  }
  if (pushed) w->depth--;
}

/* Hits ordered from the segment start. */
static void sort_hits(HitColl *hc) {
  int i, j;
  for (i = 1; i < hc->n; i++)
    for (j = i; j > 0 && hc->t[j] < hc->t[j - 1]; j--) {
      LineHit hh = hc->hits[j];
      double tt = hc->t[j];
      hc->hits[j] = hc->hits[j - 1]; hc->t[j] = hc->t[j - 1];
      hc->hits[j - 1] = hh; hc->t[j - 1] = tt;
    }
}

static HitColl *intersect(Graph *g, const double *start, const double *end, unsigned root) {
  Walk w;
  double m[16];
  Node *r = find(g, root);
  if (!r) return NULL;
  memset(&w, 0, sizeof w);
  w.g = g;
  memcpy(w.start, start, sizeof w.start);
  memcpy(w.end, end, sizeof w.end);
  w.hc = calloc(1, sizeof(HitColl));
  w.hc->type = 1;
  mat_identity(m);
  walk(&w, r, m);
  sort_hits(w.hc);
  return w.hc;
}

EXPORT void *EON_NR_LineSegmentIntersect(intptr_t h, const double *start, const double *end, unsigned root) {
  Graph *g;
  HitColl *hc = NULL;
  LOCK;
  g = graph_of(h);
  if (g) hc = intersect(g, start, end, root);
  UNLOCK;
  return hc;
}

/* World matrix of a node: the product of the transforms on its first-parent chain. */
static void world_of(Graph *g, Node *n, double *m) {
  double t[16];
  int guard = 0;
  mat_identity(m);
  while (n && guard++ < 256) {
    if (n->kind == K_TRANSFORM) { mat_mul(n->m, m, t); memcpy(m, t, sizeof t); }
    n = n->parents.n ? find(g, n->parents.v[0]) : NULL;
  }
}

/* The viewing planes at the near plane, adjusted to the aspect the way CameraNode does it. */
static void camera_planes(const Node *cam, double aspect, double *pl) {
  const double *p = cam->prm;
  double l, r, b, t;
  if (p[2] == 0) {
    double pr = p[5] * tan(0.5 * p[3]);
    l = -pr; r = pr; b = -pr; t = pr;
  } else { l = p[8]; r = p[9]; b = p[10]; t = p[11]; }
  if (p[7] != 0 && aspect > 0) {
    int binding = (int)p[1], widthAdjust = binding == 1 || (binding == 2 && aspect < 1) || (binding == 3 && aspect >= 1);
    if (widthAdjust) { double dx = (r - l) * (1 - aspect) * 0.5; l += dx; r -= dx; }
    else { double dy = (t - b) * (1 - 1 / aspect) * 0.5; b += dy; t -= dy; }
  }
  pl[0] = l; pl[1] = r; pl[2] = b; pl[3] = t;
}

/* Segment from the near to the far plane through normalized viewport position (x, y) in -1..1. */
static int pick_segment(Graph *g, unsigned camId, double x, double y, double aspect, double *start, double *end) {
  Node *cam = find(g, camId);
  double pl[4], m[16], qx, qy, nearc, farc;
  if (!cam || cam->kind != K_CAMERA || cam->nprm < 14) return 0;
  camera_planes(cam, aspect, pl);
  nearc = cam->prm[5];
  farc = cam->prm[6];
  qx = pl[0] + (x + 1) / 2 * (pl[1] - pl[0]);
  qy = pl[2] + (y + 1) / 2 * (pl[3] - pl[2]);
  start[0] = qx; start[1] = qy; start[2] = -nearc;
  if (cam->prm[0] == 0) { end[0] = qx * farc / nearc; end[1] = qy * farc / nearc; }
  else { end[0] = qx; end[1] = qy; }
  end[2] = -farc;
  world_of(g, cam, m);
  mat_point(m, start, start);
  mat_point(m, end, end);
  return 1;
}

static Window *window_of(Graph *g, unsigned id) {
  int i;
  for (i = 0; i < g->nwindows; i++)
    if (g->windows[i].id == id) return &g->windows[i];
  return NULL;
}

EXPORT void *EON_NR_Pick(intptr_t h, const double *pos, unsigned cam, unsigned root) {
  Graph *g;
  HitColl *hc = NULL;
  double s[3], e[3];
  LOCK;
  g = graph_of(h);
  if (g && pick_segment(g, cam, pos[0], pos[1], 1.0, s, e)) hc = intersect(g, s, e, root);
  UNLOCK;
  return hc;
}

/* The viewport rectangle is given as fractions of the window; window pixels count from the top. */
static int viewport_pixels(Window *win, const double *ll, const double *size, double *vp) {
  if (!win || !win->width || !win->height) return 0;
  vp[0] = ll[0] * win->width; vp[1] = ll[1] * win->height; vp[2] = size[0] * win->width; vp[3] = size[1] * win->height;
  return vp[2] > 0 && vp[3] > 0;
}

EXPORT void *EON_NR_Pick2(intptr_t h, unsigned window, int x, int y, const double *ll, const double *size, unsigned cam, unsigned root) {
  Graph *g;
  Window *win;
  HitColl *hc = NULL;
  double vp[4], s[3], e[3];
  LOCK;
  g = graph_of(h);
  win = g ? window_of(g, window) : NULL;
  if (viewport_pixels(win, ll, size, vp)) {
    double nx = 2 * (x - vp[0]) / vp[2] - 1, ny = 2 * ((win->height - y) - vp[1]) / vp[3] - 1;
    if (pick_segment(g, cam, nx, ny, vp[2] / vp[3], s, e)) hc = intersect(g, s, e, root);
  }
  UNLOCK;
  return hc;
}

/* Projects a world point to window pixels; 0 when it lies behind the camera. */
static int project(const Node *cam, const double *view, const double *pl, const double *vp, const Window *win, const double *p, double *px) {
  double e[3], x, y;
  mat_point(view, p, e);
  if (cam->prm[0] == 0) {
    if (e[2] >= -1e-12) return 0;
    x = cam->prm[5] * e[0] / -e[2];
    y = cam->prm[5] * e[1] / -e[2];
  } else { x = e[0]; y = e[1]; }
  px[0] = vp[0] + (x - pl[0]) / (pl[1] - pl[0]) * vp[2];
  px[1] = win->height - (vp[1] + (y - pl[2]) / (pl[3] - pl[2]) * vp[3]);
  return 1;
}

typedef struct {
  Graph *g; Node *cam; Window *win;
  double view[16], pl[4], vp[4], rect[4];
  HitColl *hc;
  unsigned path[256];
  int depth;
} RectWalk;

/* A shape is hit when the window rectangle its world box covers meets the pick rectangle. */
static void rect_walk(RectWalk *w, Node *n, const double *parent) {
  double m[16];
  int i, pushed = 0;
  if (w->depth >= 255) return;
  if (n->kind != K_ROOT) { w->path[w->depth++] = n->id; pushed = 1; }
  if (n->kind == K_TRANSFORM) mat_mul(parent, n->m, m);
  else memcpy(m, parent, sizeof m);
  if (n->kind == K_SHAPE && n->links[0] && find(w->g, n->links[0])) {
    Box local, world, screen;
    int c, seen = 0;
    geometry_box(w->g, find(w->g, n->links[0]), &local);
    box_empty(&world);
    box_add_box(&world, &local, m);
    box_empty(&screen);
    for (c = 0; box_valid(&world) && c < 8; c++) {
      double p[3] = { (c & 1) ? world.max[0] : world.min[0], (c & 2) ? world.max[1] : world.min[1], (c & 4) ? world.max[2] : world.min[2] }, px[3] = { 0 };
      if (project(w->cam, w->view, w->pl, w->vp, w->win, p, px)) { box_add(&screen, px); seen = 1; }
    }
    if (seen && screen.min[0] <= w->rect[2] && screen.max[0] >= w->rect[0] && screen.min[1] <= w->rect[3] && screen.max[1] >= w->rect[1]) {
      HitColl *hc = w->hc;
      LineHit *hit;
      if (hc->n == hc->cap) { hc->cap = hc->cap ? hc->cap * 2 : 8; hc->hits = realloc(hc->hits, sizeof(LineHit) * hc->cap); }
      hit = &hc->hits[hc->n++];
      memset(hit, 0, sizeof *hit);
      hit->pathLength = w->depth;
      hit->path = malloc(sizeof(int32_t) * w->depth);
      for (c = 0; c < w->depth; c++) hit->path[c] = (int32_t)w->path[c];
    }
  }
  for (i = 0; i < n->children.n; i++) {
    Node *c = find(w->g, n->children.v[i]);
    if (c && child_active(n, i)) rect_walk(w, c, m);
  }
  if (pushed) w->depth--;
}

EXPORT void *EON_NR_PickRect(intptr_t h, unsigned window, int xMin, int yMin, int xMax, int yMax, const double *ll, const double *size,
                             unsigned cam, unsigned root) {
  RectWalk w;
  Node *r;
  double m[16];
  memset(&w, 0, sizeof w);
  LOCK;
  w.g = graph_of(h);
  w.win = w.g ? window_of(w.g, window) : NULL;
  w.cam = w.g ? find(w.g, cam) : NULL;
  r = w.g ? find(w.g, root) : NULL;
  if (r && w.cam && w.cam->kind == K_CAMERA && w.cam->nprm >= 14 && viewport_pixels(w.win, ll, size, w.vp)) {
    world_of(w.g, w.cam, m);
    mat_inverse(m, w.view);
    camera_planes(w.cam, w.vp[2] / w.vp[3], w.pl);
    w.rect[0] = xMin; w.rect[1] = yMin; w.rect[2] = xMax; w.rect[3] = yMax;
    w.hc = calloc(1, sizeof(HitColl));
    w.hc->type = 2;
    mat_identity(m);
    rect_walk(&w, r, m);
  }
  UNLOCK;
  return w.hc;
}

EXPORT int EON_NR_HitCollection_GetNumberOfHits(HitColl *hc) { return hc ? hc->n : 0; }
EXPORT int EON_NR_HitCollection_GetHitsType(HitColl *hc, int *type) { *type = hc ? hc->type : 0; return hc ? 0 : E_ARG; }

EXPORT int EON_NR_HitCollection_GetLineHit(HitColl *hc, int i, LineHit *out) {
  if (!hc || hc->type != 1 || i < 0 || i >= hc->n) return E_ARG;
  *out = hc->hits[i];
  return 0;
}

EXPORT int EON_NR_HitCollection_GetPolytopeHit(HitColl *hc, int i, PolytopeHit *out) {
  if (!hc || hc->type != 2 || i < 0 || i >= hc->n) return E_ARG;
  memcpy(out, &hc->hits[i], sizeof *out);
  return 0;
}

EXPORT int EON_NR_HitCollection_Release(HitColl *hc) {
  int i;
  if (!hc) return E_ARG;
  for (i = 0; i < hc->n; i++) free(hc->hits[i].path);
  free(hc->hits); free(hc->t); free(hc);
  return 0;
}

/* ---------------------------------------------------------------- windows and events */

static Window *add_window(Graph *g, intptr_t host) {
  Window *w;
  g->windows = realloc(g->windows, sizeof(Window) * (g->nwindows + 1));
  w = &g->windows[g->nwindows];
  memset(w, 0, sizeof *w);
  w->id = (unsigned)++g->nwindows;
  w->host = host;
  w->paint = 1;
  return w;
}

EXPORT int EON_NR_CreateWindow(intptr_t h, intptr_t host) {
  int r;
  LOCK;
  r = graph_of(h) ? (int)add_window(graph_of(h), host)->id : E_NULLGRAPH;
  UNLOCK;
  return r;
}

EXPORT int EON_NR_CreateWindowXlib(intptr_t h, intptr_t display, unsigned host) { return EON_NR_CreateWindow(h, (intptr_t)host); }

/* Runs the statements with w bound to window id of graph h, or returns the lookup error. */
#define WITH_WINDOW(h, id, ...) \
  do { int err_ = E_NULLGRAPH; Window *w = NULL; LOCK; if (graph_of(h)) { w = window_of(graph_of(h), id); err_ = w ? 0 : E_ID; } \
       if (w) { __VA_ARGS__; } UNLOCK; return err_; } while (0)

EXPORT int EON_NR_SetWindowSize(intptr_t h, unsigned id, unsigned width, unsigned height) {
  WITH_WINDOW(h, id, if (w->width != width || w->height != height) { w->width = width; w->height = height; w->paint = 1; });
}

EXPORT int EON_NR_SetWindowFullsize(intptr_t h, unsigned id, int enable) { WITH_WINDOW(h, id, if (w->fullsize != !!enable) { w->fullsize = !!enable; w->paint = 1; }); }
EXPORT int EON_NR_GetWindowFullsize(intptr_t h, unsigned id, int *enabled) { WITH_WINDOW(h, id, *enabled = w->fullsize); }

/* There is no screen: a fullsize window covers what the window is given. */
EXPORT int EON_NR_GetFullsizeRect(intptr_t h, unsigned id, int *left, int *right, int *top, int *bottom) {
  WITH_WINDOW(h, id, { *left = 0; *right = (int)w->width; *top = 0; *bottom = (int)w->height; });
}

EXPORT int EON_NR_GetRenderWindowHandle(intptr_t h, unsigned id, intptr_t *hwnd) { *hwnd = 0; WITH_WINDOW(h, id, *hwnd = w->host); }
EXPORT int EON_NR_SetFocus(intptr_t h, unsigned id, int focus) { WITH_WINDOW(h, id, w->focus = focus); }
EXPORT int EON_NR_ProcessMessages(intptr_t h, unsigned id) { WITH_WINDOW(h, id, (void)w); }

/* A paint request is reported once, until something asks for the next one. */
EXPORT int EON_NR_GetPaintRequest(intptr_t h, unsigned id, int *requested) { WITH_WINDOW(h, id, { *requested = w->paint; w->paint = 0; }); }

EXPORT int EON_NR_SetCursorShape(intptr_t h, const char *shape) {
  int r = E_NULLGRAPH, i;
  LOCK;
  if (graph_of(h)) {
    Graph *g = graph_of(h);
    for (i = 0; i < g->nwindows; i++) { free(g->windows[i].cursor); g->windows[i].cursor = dup_str(shape); }
    r = 0;
  }
  UNLOCK;
  return r;
}

EXPORT int EON_NR_ClearEvents(intptr_t h, unsigned id) { WITH_WINDOW(h, id, { memset(w->mouse, 0, sizeof w->mouse); w->nkeys = 0; }); }

typedef struct {
  int32_t positiveFlank, click, l, m, r, shift, ctrl, x, y;
} MouseData; /* NativeRenderer.MouseData */

static int mouse_data(intptr_t h, unsigned id, int slot, MouseData *d) {
  WITH_WINDOW(h, id, {
    MouseSlot *s = &w->mouse[slot];
    d->click = s->pending; d->positiveFlank = s->flank; d->x = s->x; d->y = s->y;
    d->l = s->state & 1; d->m = (s->state >> 1) & 1; d->r = (s->state >> 2) & 1;
    d->shift = (s->state >> 3) & 1; d->ctrl = (s->state >> 4) & 1;
  });
}

EXPORT int EON_NR_GetMouseMoveData(intptr_t h, unsigned id, MouseData *d) { return mouse_data(h, id, 0, d); }
EXPORT int EON_NR_GetLButtonClickData(intptr_t h, unsigned id, MouseData *d) { return mouse_data(h, id, 1, d); }
EXPORT int EON_NR_GetMButtonClickData(intptr_t h, unsigned id, MouseData *d) { return mouse_data(h, id, 2, d); }
EXPORT int EON_NR_GetRButtonClickData(intptr_t h, unsigned id, MouseData *d) { return mouse_data(h, id, 3, d); }
EXPORT int EON_NR_GetLButtonDblClickData(intptr_t h, unsigned id, MouseData *d) { return mouse_data(h, id, 4, d); }
EXPORT int EON_NR_GetMButtonDblClickData(intptr_t h, unsigned id, MouseData *d) { return mouse_data(h, id, 5, d); }
EXPORT int EON_NR_GetRButtonDblClickData(intptr_t h, unsigned id, MouseData *d) { return mouse_data(h, id, 6, d); }

/* Keys come out in the order they were posted, one per call. */
EXPORT int EON_NR_GetKeyboardData(intptr_t h, unsigned id, int32_t *d) {
  WITH_WINDOW(h, id, {
    d[0] = w->nkeys > 0;
    if (w->nkeys) { d[1] = w->keys[0][0]; d[2] = w->keys[0][1]; memmove(w->keys, w->keys + 1, sizeof(w->keys[0]) * --w->nkeys); }
  });
}

/* Feeds the windows created in host window `host`, as the windowing system would: kind 0 is a
 * move, 1 to 3 a left, middle or right button event (positiveFlank 1 for the press, 0 for the
 * click that ends it), 4 to 6 a double click. state holds bits 1 left, 2 middle, 4 right, 8 shift,
 * 16 ctrl. Returns the number of windows fed. */
EXPORT int JalnetiaOSGRenderer_PostMouseEvent(intptr_t host, int kind, int x, int y, int positiveFlank, int state) {
  Graph *g;
  int i, fed = 0;
  if (kind < 0 || kind > 6) return E_ARG;
  LOCK;
  for (g = g_graphs; g; g = g->next)
    for (i = 0; i < g->nwindows; i++)
      if (g->windows[i].host == host) {
        MouseSlot *s = &g->windows[i].mouse[kind];
        s->pending = 1; s->flank = positiveFlank; s->x = x; s->y = y; s->state = state;
        fed++;
      }
  UNLOCK;
  return fed;
}

EXPORT int JalnetiaOSGRenderer_PostKeyEvent(intptr_t host, int character, int repeat) {
  Graph *g;
  int i, fed = 0;
  LOCK;
  for (g = g_graphs; g; g = g->next)
    for (i = 0; i < g->nwindows; i++) {
      Window *w = &g->windows[i];
      if (w->host == host && w->nkeys < 64) { w->keys[w->nkeys][0] = character; w->keys[w->nkeys][1] = repeat; w->nkeys++; fed++; }
    }
  UNLOCK;
  return fed;
}

/* ---------------------------------------------------------------- frames, dumps and checks */

static void write_blank_image(const char *file, unsigned width, unsigned height) {
  FILE *f = fopen(file, "wb");
  unsigned i;
  if (!f) return;
  fprintf(f, "P6\n%u %u\n255\n", width, height);
  for (i = 0; i < width * height * 3; i++) fputc(0, f);
  fclose(f);
}

/* Nothing is drawn: a frame counts, clears the paint request and completes a pending screen dump
 * with a blank image of the window's size. */
EXPORT int EON_NR_Render(intptr_t h, unsigned id, double time, int flags, unsigned root) {
  WITH_WINDOW(h, id, {
    Graph *g = graph_of(h);
    w->frames++; w->lastTime = time; w->paint = 0;
    if (g->dumpFile && !g->dumpDone) { write_blank_image(g->dumpFile, w->width, w->height); g->dumpDone = 1; }
  });
}

EXPORT int EON_NR_ScreenDump(intptr_t h, const char *file) {
  int r = E_NULLGRAPH;
  LOCK;
  if (graph_of(h)) { Graph *g = graph_of(h); free(g->dumpFile); g->dumpFile = dup_str(file); g->dumpDone = 0; r = 0; }
  UNLOCK;
  return r;
}

EXPORT int EON_NR_CheckScreenDumpResult(intptr_t h, int *result) {
  int r = E_NULLGRAPH;
  LOCK;
  if (graph_of(h)) { *result = graph_of(h)->dumpDone; r = 0; }
  UNLOCK;
  return r;
}

/* Every link goes both ways and names a node that exists. */
EXPORT int EON_NR_InvariantCheck(intptr_t h, int what) {
  Graph *g;
  int i, j, r = 0;
  LOCK;
  g = graph_of(h);
  if (!g) r = E_NULLGRAPH;
  for (i = 0; g && i < g->tablecap && !r; i++) {
    Node *n = g->table[i];
    if (!n) continue;
    for (j = 0; j < n->children.n && !r; j++) { Node *c = find(g, n->children.v[j]); if (!c || !ids_has(&c->parents, n->id)) r = -1; }
    for (j = 0; j < n->attrs.n && !r; j++) { Node *c = find(g, n->attrs.v[j]); if (!c || !ids_has(&c->parents, n->id)) r = -1; }
    for (j = 0; j < n->parents.n && !r; j++) {
      Node *p = find(g, n->parents.v[j]);
      if (!p || (!ids_has(&p->children, n->id) && !ids_has(&p->attrs, n->id))) r = -1;
    }
  }
  UNLOCK;
  return r;
}

static int cmp_ids(const void *a, const void *b) {
  unsigned x = (*(Node *const *)a)->id, y = (*(Node *const *)b)->id;
  return x < y ? -1 : x > y;
}

static void write_ids(FILE *f, const char *label, const IdList *l) {
  int i;
  fprintf(f, " %s=[", label);
  for (i = 0; i < l->n; i++) fprintf(f, i ? " %u" : "%u", l->v[i]);
  fputc(']', f);
}

/* One line per node, ordered by id, then one per window. */
EXPORT int EON_NR_WriteTreeToFile(intptr_t h, const char *file) {
  Graph *g;
  Node **all;
  FILE *f;
  int i, j, c = 0;
  LOCK;
  g = graph_of(h);
  if (!g) { UNLOCK; return E_NULLGRAPH; }
  f = fopen(file, "w");
  if (!f) { UNLOCK; return E_ARG; }
  all = malloc(sizeof(Node *) * (g->count + 1));
  for (i = 0; i < g->tablecap; i++)
    if (g->table[i]) all[c++] = g->table[i];
  qsort(all, c, sizeof(Node *), cmp_ids);
  for (i = 0; i < c; i++) {
    Node *n = all[i];
    fprintf(f, "%u %s name=\"%s\" manager=\"%s\"", n->id, kind_names[n->kind], n->name, n->manager);
    write_ids(f, "parents", &n->parents);
    write_ids(f, "children", &n->children);
    write_ids(f, "attributes", &n->attrs);
    if (n->kind == K_TRANSFORM || n->kind == K_TEXTURE) {
      fprintf(f, " matrix=[");
      for (j = 0; j < 16; j++) fprintf(f, j ? " %.9g" : "%.9g", n->m[j]);
      fputc(']', f);
    }
    fprintf(f, " links=[");
    for (j = 0; j < 8; j++) fprintf(f, j ? " %u" : "%u", n->links[j]);
    fputc(']', f);
    if (n->kind == K_MATERIAL) fprintf(f, " texture=%u", n->textures[0]);
    if (n->kind >= K_BOX && n->kind <= K_SPHERE)
      fprintf(f, " center=[%.9g %.9g %.9g] size=[%.9g %.9g %.9g] radius=%.9g height=%.9g", n->center[0], n->center[1], n->center[2],
              n->size[0], n->size[1], n->size[2], n->radius, n->height);
    if (n->kind == K_SKYBOX) fprintf(f, " size=[%.9g %.9g %.9g]", n->size[0], n->size[1], n->size[2]);
    if (n->subs.n) write_ids(f, "slots", &n->subs);
    if (n->nints) {
      fprintf(f, " indices=[");
      for (j = 0; j < n->nints; j++) fprintf(f, j ? " %d" : "%d", n->ints[j]);
      fputc(']', f);
    }
    if (n->nfloats) {
      fprintf(f, " values=[");
      for (j = 0; j < n->nfloats; j++) fprintf(f, j ? " %.9g" : "%.9g", n->floats[j]);
      fputc(']', f);
    }
    if (n->nprm) {
      fprintf(f, " settings=[");
      for (j = 0; j < n->nprm; j++) fprintf(f, j ? " %.9g" : "%.9g", n->prm[j]);
      fputc(']', f);
    }
    for (j = 0; j < n->nuniforms; j++) {
      int k;
      fprintf(f, " uniform:%s:0x%X:%d=[", n->uniforms[j].name, n->uniforms[j].type, n->uniforms[j].count);
      for (k = 0; k < n->uniforms[j].nvals; k++) fprintf(f, k ? " %.9g" : "%.9g", n->uniforms[j].vals[k]);
      fputc(']', f);
    }
    for (j = 0; j < n->nattribs; j++) fprintf(f, " attribute:%s=%d", n->attrnames[j], n->attrindex[j]);
    if (n->ndata) fprintf(f, " bytes=%u", n->ndata);
    if (n->text) fprintf(f, " textLength=%d", (int)strlen(n->text));
    fputc('\n', f);
  }
  for (i = 0; i < g->nwindows; i++) {
    Window *w = &g->windows[i];
    fprintf(f, "window %u host=%ld size=%ux%u fullsize=%d focus=%d frames=%u cursor=%s\n", w->id, (long)w->host, w->width, w->height,
            w->fullsize, w->focus, w->frames, w->cursor ? w->cursor : "");
  }
  free(all);
  fclose(f);
  UNLOCK;
  return 0;
}
