#!/bin/bash
# Tests of the launcher's three jobs against the stand-ins; `make test` runs them under xvfb-run.
cd "$(dirname "$0")/.."
pasados=0 fallidos=0
www=$(mktemp -d) puerto=$((20000 + RANDOM % 20000))
mkdir -p $www/cliente/fondo $www/otro
export XDG_CONFIG_HOME=$www
cert-sync --user out/servidor.pem > /dev/null
python3 stubs/servidor.py $puerto $www out/servidor.pem 2> $www.log &
trap "kill $!" EXIT
until (exec 3<> /dev/tcp/127.0.0.1/$puerto) 2> /dev/null; do sleep 0.2; done

# copiar: a new folder d with the launcher and user32 from out/ and an empty bin/
copiar() {
    d=$(mktemp -d)
    mkdir $d/bin
    cp out/Launcher.exe out/libuser32.so $d
}

comprobar() {
    if eval "$2"; then pasados=$((pasados + 1)); else fallidos=$((fallidos + 1)); echo "FALLO: $1: $2"; fi
}

# servir VERSION CONTENIDO RUTA [HASH]: serves CONTENIDO at RUTA and a fondo.json that points at it
servir() {
    printf %s "$2" > $www/$3
    printf '{"version": "%s", "cipsoft_rcc": "http://server.example/%s", "cipsoft_sha256": "%s"}' \
        "$1" "$3" "${4:-$(sha256sum < $www/$3 | cut -c1-64)}" > $www/cliente/fondo/fondo.json
}

# actualizar RECURSO [MARCA]: runs a new copy, with no client, with that resource and marker in bin/
actualizar() {
    copiar
    r=$d/bin/graphics_resources.rcc
    printf %s "$1" > $r
    [ -z "$2" ] || printf %s "$2" > $r.fondo
    http_proxy=http://127.0.0.1:$puerto mono $d/Launcher.exe
    codigo=$?
}

servir v2 nuevo cliente/fondo/a.rcc
actualizar viejo
comprobar "nueva versión" '[ "$(cat $r)" = nuevo ] && [ "$(cat $r.bak)" = viejo ] && [ "$(cat $r.fondo)" = v2 ] && grep -q CONNECT $www.log && grep -q "Fondo actualizado a v2" $d/log/launcher.log'
comprobar "sin cliente" '[ $codigo = 1 ] && grep -q "No existe $d/bin/aFensavikClient.exe" $d/log/launcher.log'

servir v3 malo cliente/fondo/b.rcc $(printf 0%.0s {1..64})
actualizar viejo
comprobar "hash incorrecto" '[ "$(cat $r)" = viejo ] && [ ! -e $r.descarga ] && [ ! -e $r.fondo ] && grep -q "Hash incorrecto, se ignora v3" $d/log/launcher.log'
servir v4 nuevo otro/c.rcc
actualizar viejo
comprobar "fuera de la carpeta" '[ "$(cat $r)" = viejo ] && grep -q fondo.json $www.log && ! grep -q c.rcc $www.log'

servir v5 nuevo cliente/fondo/e.rcc
actualizar viejo v5
comprobar "ya al día" '[ "$(cat $r)" = viejo ] && ! grep -q e.rcc $www.log'
servir v6 igual cliente/fondo/f.rcc
actualizar igual
comprobar "ya con el hash" '[ "$(cat $r.fondo)" = v6 ] && [ ! -e $r.bak ] && ! grep -q f.rcc $www.log'

# No update (nothing on port 9); the client starts all the same and its window is retitled.
copiar
cp out/bin/aFensavikClient.exe $d/bin
http_proxy=http://127.0.0.1:9 mono $d/Launcher.exe "uno dos" tres > $d/salida &
lanzador=$!
for i in $(seq 40); do
    titulos=$(xwininfo -root -tree | grep ' - uno dos tres"')
    grep -q '"FensaVik - ' <<< "$titulos" && break
    sleep 0.2
done
comprobar "título" '[ "$titulos" ] && ! grep -vq "\"FensaVik - " <<< "$titulos"'
wait $lanzador
codigo=$?
comprobar "cliente" '[ $codigo = 0 ] && [ "$(cat $d/salida)" = "$(printf "%s\n" $d/bin "uno dos" tres)" ] && grep -q ERROR: $d/log/launcher.log'

echo "$pasados passed, $fallidos failed"
[ $fallidos = 0 ]
