// Debug info for example.c: globals, struct layouts, and each procedure's locals and lines.
procedure globaldecls()
{
  assert {:varname "g"} {:vartype "int"} true;
}

procedure structdecl()
{
  assert {:structname "node"} true;
  assert {:vartype "int"} {:varname "val"} {:actualOffset 0} true;
  assert {:vartype "int"} {:varname "key"} {:actualOffset 4} true;
}

procedure main()
{
  assert {:varname "a"} {:vartype "int"} true;
  assert {:varname "b"} {:vartype "int"} {:NotOnStack} true;
  assert {:varname "p"} {:vartype "int*"} true;
  assert {:varname "n"} {:vartype "struct node*"} true;
  assert {:sourcefile "example.c"} {:sourceline 6} true;
  assert {:sourcefile "example.c"} {:sourceline 7} true;
  assert {:sourcefile "example.c"} {:sourceline 8} true;
  assert {:sourcefile "example.c"} {:sourceline 9} true;
  assert {:sourcefile "example.c"} {:sourceline 10} true;
  assert {:sourcefile "example.c"} {:sourceline 11} true;
  assert {:sourcefile "example.c"} {:sourceline 12} true;
  assert {:sourcefile "example.c"} {:sourceline 13} true;
  assert {:sourcefile "example.c"} {:sourceline 14} true;
  assert {:sourcefile "example.c"} {:sourceline 16} true;
  assert {:sourcefile "example.c"} {:sourceline 17} true;
}
