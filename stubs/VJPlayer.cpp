// Stand-in for VJPlayer.dll and USER32, built as libVJPlayer.so and mapped by src/App.config.
// CVJPlayer, the Direct3D renderer, is not rebuilt: it checks that the show file opens and
// prints what it is asked to do. TinyXML is handed on to Debian's libtinyxml. GNU ld cannot
// export the MSVC names, so the entry points have plain names.
#include <cstdio>
#include <list>
#include <tinyxml.h>

// What the program reads a node through: the type code at offset 20, as in 32-bit TinyXML.
struct Node { char unused[20]; int type; TiXmlNode *node; };
// The document keeps the records of the nodes handed to the program, and frees them with itself.
struct Document : TiXmlDocument { std::list<Node> nodes; };
struct CVJPlayer { bool playing; };

extern "C" {

void *New(unsigned size) { return operator new(size); }
void Delete(void *p) { operator delete(p); }

Node *AssignDocument(Node *doc, const char *text) {
    Document *document = new Document;
    document->Parse(text);
    doc->type = document->Type();
    doc->node = document;
    return doc;
}

Node *FirstChildNamed(Node *parent, const char *name) {
    TiXmlNode *child = parent->node->FirstChild(name);
    if (!child) return 0;
    std::list<Node> &nodes = static_cast<Document *>(child->GetDocument())->nodes;
    nodes.push_back(Node{{}, child->Type(), child});
    return &nodes.back();
}

void DestroyNode(Node *node) { delete node->node; }

int SafeInteger(Node *element, const char *name, int value) {
    if (element) element->node->ToElement()->QueryIntAttribute(name, &value);
    return value;
}

float SafeFloat(Node *element, const char *name, float value) {
    if (element) element->node->ToElement()->QueryFloatAttribute(name, &value);
    return value;
}

const char *SafeString(Node *element, const char *name, const char *value) {
    const char *found = element ? element->node->ToElement()->Attribute(name) : 0;
    return found ? found : value;
}

bool InitializePlayer(CVJPlayer *player, const char *show, const char *media, float bpm,
                      bool fullscreen, bool vsync, bool loop, bool mute) {
    FILE *file = fopen(show, "rb");
    if (!file) return false;
    fclose(file);
    printf("initialize: show %s, media %s, bpm %.1f, fullscreen %d, vsync %d, loop %d, mute %d\n",
           show, media, bpm, fullscreen, vsync, loop, mute);
    fflush(stdout);
    return true;
}

void StartPlay(CVJPlayer *player) {
    player->playing = true;
    puts("play");
    fflush(stdout);
}

bool StopPlay(CVJPlayer *player) {
    player->playing = false;
    puts("stop");
    fflush(stdout);
    return true;
}

// The stand-in holds nothing beyond its record, which delete frees.
void DestroyPlayer(CVJPlayer *player) {}

int MessageBoxA(void *window, const char *text, const char *caption, unsigned type) {
    fprintf(stderr, "%s: %s\n", caption, text);
    return 1;
}

}
