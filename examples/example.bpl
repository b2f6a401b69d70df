// example.c as the C front end lays it out: each C line starts with its marker assert.
var g: int;
var Mem_T.INT4: [int]int;
var Mem_T.val_node: [int]int;
var Mem_T.key_node: [int]int;

procedure {:entrypoint} main()
{
  var a: int;
  var b: int;
  var p: int;
  var n: int;

  b := 100;
  assert {:sourcefile "example.c"} {:sourceline 6} true;
  n := 200;
  assert {:sourcefile "example.c"} {:sourceline 7} true;
  a := 3;
  assert {:sourcefile "example.c"} {:sourceline 8} true;
  p := b;
  assert {:sourcefile "example.c"} {:sourceline 9} true;
  Mem_T.INT4[p] := a + 4;
  assert {:sourcefile "example.c"} {:sourceline 10} true;
  Mem_T.val_node[n + 0] := Mem_T.INT4[b];
  assert {:sourcefile "example.c"} {:sourceline 11} true;
  Mem_T.key_node[n + 4] := a;
  assert {:sourcefile "example.c"} {:sourceline 12} true;
  g := a * 2;
  assert {:sourcefile "example.c"} {:sourceline 13} true;
  goto then, else;
then:
  assume g > 5;
  assert {:sourcefile "example.c"} {:sourceline 14} true;
  a := a - 10;
  goto join;
else:
  assume !(g > 5);
  assert {:sourcefile "example.c"} {:sourceline 16} true;
  a := a + 1;
  goto join;
join:
  assert {:sourcefile "example.c"} {:sourceline 17} true;
  assert a > 0 || g > 100;
  return;
}
