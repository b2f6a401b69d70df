struct node { int val; int key; };
int g;

int main() {
  int a, b, *p;
  struct node *n = malloc(sizeof(struct node));
  a = 3;
  p = &b;
  *p = a + 4;
  n->val = b;
  n->key = a;
  g = a * 2;
  if (g > 5)
    a = a - 10;
  else
    a = a + 1;
  assert(a > 0 || g > 100);
}
