#!/bin/sh
# Stand-in for the Xamarin.Android resource build step: copies the app's Resources/ with
# lower-cased file names (aapt accepts no others), runs Debian's aapt to make R.java, and turns
# R.java into the C# class BralaVel.Resource, with the file-based names back in the code's case.
# usage: resource-gen.sh PROJECT_DIR OBJ_DIR OUTPUT_CS
set -e
proj=$1; obj=$2; out=$3
rm -rf "$obj/res" "$obj/gen"; mkdir -p "$obj/res" "$obj/gen"
: > "$obj/names"
for d in layout values drawable raw; do
  [ -d "$proj/Resources/$d" ] || continue
  mkdir -p "$obj/res/$d"
  for f in "$proj/Resources/$d"/*; do
    b=$(basename "$f"); l=$(echo "$b" | tr A-Z a-z)
    cp "$f" "$obj/res/$d/$l"
    echo "${l%.*} ${b%.*}" >> "$obj/names"
  done
done
aapt package -f -m -J "$obj/gen" -M "$proj/Properties/AndroidManifest.xml" -S "$obj/res" \
  -I /usr/share/android-framework-res/framework-res.apk
awk 'function hex(s,  i, v) { v = 0; s = tolower(substr(s, 3)); for (i = 1; i <= length(s); i++) v = v * 16 + index("0123456789abcdef", substr(s, i, 1)) - 1; return v }
  FNR == NR { name[$1] = $2; next }
  /public static final class/ { c = $5; cls = toupper(substr(c, 1, 1)) substr(c, 2); if (c == "attr") cls = "Attribute"
    print "\t\tpublic partial class " cls " {"; next }
  /public static final int/ { split($5, kv, "="); sub(";", "", kv[2]); n = kv[1]
    if (c != "id" && c != "string" && c != "color" && c != "style" && (n in name)) n = name[n]
    printf "\t\t\tpublic const int %s = %d;\n", n, hex(kv[2]); next }
  /^    }/ { print "\t\t}" }
  BEGIN { print "namespace BralaVel {\n\tpublic partial class Resource {" }
  END { print "\t}\n}" }' "$obj/names" $(find "$obj/gen" -name R.java) > "$out"
